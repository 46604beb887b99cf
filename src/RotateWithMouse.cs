/*
 * Lets the player drag a rigidbody object to aim it at the mouse and flick it into a spin. A click
 * that hits a collider stops any spin and starts Spin. Spin keeps the object facing the ray hit
 * while Fire1 is held. When the button is released or the ray stops hitting, Kick applies a torque
 * impulse from the latest mouse movement.
 */
using System;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(Rigidbody))]
public class RotateWithMouse : MonoBehaviour
{
	public float torqueForce;
	public float radFraction;
	public Transform cube;

	public RotateWithMouse()
	{
		torqueForce = 1;
		radFraction = 0.8f;
	}

	public void  OnMouseDown()
	{
		RaycastHit hit;
		
		// LookAt may move cube as well, so its world rotation is saved before and put back after.
		var quaternion = cube.transform.rotation;
		rigidbody.angularVelocity = Vector3.zero;
		if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit)) {
			transform.LookAt(hit.point);
			cube.transform.rotation = quaternion;
			StartCoroutine_Auto(Spin());
		}	
	}

	public IEnumerator  Spin()
	{
		var hit = new RaycastHit();
		while (Input.GetButton("Fire1")) {
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit)) {
				var vector = hit.point - transform.position;
				vector.z = 0;
				transform.LookAt(hit.point);	
			}	
			else {
				Kick();
				yield break;
			}
			yield return null;	
		}
		Kick();
	}
	
	public void  Kick()
	{
		var x = Input.GetAxis("Mouse X");
		var y = Input.GetAxis("Mouse Y");
		// Horizontal mouse motion turns the object about the up axis with its sign reversed, and
		// vertical motion turns it about the right axis, both scaled by torqueForce.
		rigidbody.AddTorque((x * -1) * Vector3.up * torqueForce, ForceMode.Impulse);
		rigidbody.AddTorque(y * Vector3.right * torqueForce, ForceMode.Impulse);
	}
}
