/*
 * Shakes the camera for a set time by slipping a temporary "shaker" object between the camera and
 * its holder and moving that object each frame. Awake stores the static instance, and it records
 * the holder as the camera's parent at startup. ShakeCamera is a coroutine, so it must be run
 * through StartCoroutine. Each frame it adds a random push to a velocity, scales the result by the
 * distance from the origin and by a time envelope, and clamps the shaker's height to minHeight.
 * After that it tears the shaker down.
 */
using System;
using System.Collections;
using UnityEngine;

[System.Serializable]
public class CameraShake : MonoBehaviour {
	
	public static CameraShake cs;

	private Transform cameraTransform;
	private Transform cameraHolder;

	public float relSpringStrength = 1f;
	public float minHeight = 0f;


	public void Awake () {

		CameraShake.cs = this;
		cameraTransform = transform;
		cameraHolder = cameraTransform.parent;
	}
	
	public IEnumerator ShakeCamera (Vector3 xOrigin, float shakeTime, float diffusionVelocity) {
        float _ElapsedTime;
        Vector3 currentVelocity;
        float distFactor;
        GameObject shaker = new GameObject("shaker");
        Transform shakerTransform = shaker.transform;
        // The shaker takes the camera's current parent and an identity local transform, so the
        // camera does not move when it is reparented.
        shakerTransform.parent = cameraTransform.parent;
        shakerTransform.localPosition = Vector3.zero;
        shakerTransform.localRotation = Quaternion.identity;
        shakerTransform.localScale = Vector3.one;

        cameraTransform.parent = shakerTransform;
        cameraTransform.localRotation = Quaternion.identity;
        cameraTransform.localScale = Vector3.one;

        currentVelocity = Vector3.zero;
        _ElapsedTime = 0;
        while (_ElapsedTime < shakeTime) {
        	_ElapsedTime += Time.deltaTime;
        	Vector3 diff = cameraHolder.position - xOrigin;
        	float sqrMagnitude = diff.sqrMagnitude;
        	// Inverse-square falloff: a holder 3 units from xOrigin gives 1/9, and anything within
        	// 1 unit gets the full shake.
        	if (sqrMagnitude > 1.0F) {
        		distFactor = 1.0F/sqrMagnitude;
        		} else {
        		distFactor = 1.0F;
        		}
        	// Fraction of the shake time used, from 0 to 1, which is passed to RenteRa.Envelope.
        	float _envelope = Mathf.InverseLerp(0, shakeTime, _ElapsedTime);

            Vector3 _randVect = UnityEngine.Random.onUnitSphere;
			// The random push, minus a constant pull of relSpringStrength back toward the holder,
			// makes the offset wander around the camera's rest point.
			currentVelocity += Time.deltaTime*(_randVect - relSpringStrength*shakerTransform.localPosition.normalized);
			shakerTransform.localPosition = distFactor*diffusionVelocity*RenteRa.Envelope(_envelope)*currentVelocity;

			// Keeps the shaken camera from dropping below minHeight in world space.
			float knob = Mathf.Max(shakerTransform.position.y, minHeight);
			Vector3 shakerPosition = shakerTransform.position;
			shakerPosition.y = knob;
			shakerTransform.position = shakerPosition;

            yield return null;
        }

        //enforce original position.
        shaker.active = false;
        Transform _givenBirth = (Transform) shaker.GetComponentInChildren(typeof(Transform));
        if (_givenBirth) {
	        _givenBirth.parent = shakerTransform.parent;
	        _givenBirth.localRotation = Quaternion.identity;
	        _givenBirth.localScale = Vector3.one;
	    }
	    shakerTransform.DetachChildren();

        Destroy(shaker);
    }
}
