/*
 * Each frame, and once on Awake, sets toRotate's absolute yaw to relRotSpeed times the shared
 * sceneControllerScript.rotationParameter.
 */
using UnityEngine;

[System.Serializable]
public class animateRotation : MonoBehaviour
{


	public Transform toRotate;
	public float relRotSpeed = 1.0f;

	public void Awake()
	{
		this.UpdateRotation();
	}

	public void Update()
	{
		this.UpdateRotation();
	}

	public void UpdateRotation()
	{
		toRotate.rotation = Quaternion.Euler(0, relRotSpeed * sceneControllerScript.rotationParameter, 0);
	}
}
