/*
 * Clicking the object turns cameraPivot back to the local rotation it had at Start, which a hidden
 * copy keeps. The static running flag blocks a new reset while any instance is already running
 * one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class cameraResetScript : MonoBehaviour
  {
    public Transform cameraPivot;
    public float inverseSpeed;
    public static bool running;
    private Transform ghostPivot;
    
    public cameraResetScript()
      {
        inverseSpeed = 0.01f;
      }
    
    public void Start()
      {
        running = false;
        GameObject go;
        // The copy shares the pivot's parent, so its local rotation holds the saved starting pose.
        go = new GameObject();
        ghostPivot = go.transform;
        ghostPivot.parent = cameraPivot.parent;
        ghostPivot.localPosition = cameraPivot.localPosition;
        ghostPivot.localRotation = cameraPivot.localRotation;
      }
    
    public void OnMouseDown()
      {
        if (!running)
            {
                running = true;
                StartCoroutine_Auto(ResetPivot());
            }
      }
    
    public IEnumerator ResetPivot()
      {
        Vector3 initDir;
        Vector3 endDir;
        float f;
        float timeCount;
        float realTimeOld;
        float timeToReset;
        initDir = cameraPivot.TransformDirection(Vector3.forward);
        endDir = ghostPivot.TransformDirection(Vector3.forward);
        // Duration grows with the angle left to turn: 90 degrees at 0.01 gives 0.9 seconds, and a
        // zero angle skips the loop.
        timeToReset = inverseSpeed * Vector3.Angle(endDir,initDir);
        timeCount = 0f;
        realTimeOld = Time.realtimeSinceStartup;
        while ((timeCount<timeToReset))
            {
                f = Mathf.InverseLerp(0,timeToReset,timeCount);
                // Slerps from the current, already-moved rotation, so each step closes a growing
                // share of the remaining gap.
                cameraPivot.localRotation = Quaternion.Slerp(cameraPivot.localRotation,ghostPivot.localRotation,f);
                yield return null;
                // Real time keeps the reset moving even when Time.timeScale is zero.
                timeCount += Time.realtimeSinceStartup - realTimeOld;
                realTimeOld = Time.realtimeSinceStartup;
            }
        // Snaps exactly to the target, because the loop ends before f reaches 1.
        cameraPivot.localRotation = ghostPivot.localRotation;
        running = false;
        yield break;
      }
    
  }
