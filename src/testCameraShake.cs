/*
 * A click on this object starts the referenced CameraShake's coroutine at this object's position.
 * Each frame also publishes unscaled real time since the previous frame.
 */
using System;
using UnityEngine;


[System.Serializable]
public class testCameraShake : MonoBehaviour
{

    public CameraShake cameraShake;
    public float duration        = 1.0f;
    public float shakeVelocity   = 1.0f;
    
    float previousTime;

    public void Start() {
        // Seeding the time here makes the first Update delta cover the time since Start.
        previousTime = Time.realtimeSinceStartup; 
    }


    public void OnMouseDown() {
        cameraShake.StartCoroutine_Auto(cameraShake.ShakeCamera(transform.position, duration, shakeVelocity));
    }
    
    public void Update() {
        gameControllerScript.realTimeDelta = Time.realtimeSinceStartup - previousTime;
        previousTime = Time.realtimeSinceStartup;
    }
    
    
}    // end of class testCameraShake
