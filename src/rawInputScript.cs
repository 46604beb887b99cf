/*
 * Eases two axis values, dX and dY, toward the Horizontal and Vertical input and back to zero, and
 * shows them in two GUI texts. A per-frame loop started in Start watches presses and releases.
 * Each press starts an accelerate coroutine tagged with a fresh index, and any later change to
 * that index makes the coroutine move on. Timing uses real seconds, so time scale does not change
 * the ramp.
 */
using System;
using UnityEngine;
using System.Collections;


[System.Serializable]
public class rawInputScript : MonoBehaviour
{

    public GUIText horizText;
    public GUIText vertText;
    public float axisGravity             = 1.0f;  // speed to reach zero
    public float axisSensitivity         = 1.0f;  // speed to reach max
    
    /// <summary>
    /// Generation counters, bumped on each press and each release, so a running coroutine can tell
    /// whether it still owns its axis.
    /// </summary>
    int accelHorizIndex;
    int accelVertIndex;
    bool horizButtonDown;
    bool vertButtonDown;
    float dX = 0.0f;
    float dY = 0.0f;
    
    /// <summary>
    /// True while an accelerate or decay coroutine is live for that axis; this gates the label
    /// updates.
    /// </summary>
    bool keyboardXRotation = false;
    bool keyboardYRotation = false;

    public void Start() {
        StartCoroutine_Auto(KeyboardRotate());
    }
    
    public IEnumerator KeyboardRotate() {
        while (true) {
            accelHorizIndex = 0;
            accelVertIndex  = 0;
            vertButtonDown = false;
            horizButtonDown = false;
            dX  = 0.0f;
            dY  = 0.0f;
            keyboardXRotation = false;              
            keyboardYRotation = false;              
            while (true) {
               // Example: the index goes from 0 to 1 on a press and coroutine 1 runs; the release
               // makes it 2, which ends coroutine 1's hold loop.
               if ( Input.GetButtonDown("Horizontal") && !horizButtonDown  ) {
                    horizButtonDown = true;
                    accelHorizIndex++;
                    StartCoroutine_Auto(AccelerateHorizontalAxis(accelHorizIndex ));
               }
            
                // A release counts only once the button is fully up; bumping the index switches
                // the running coroutine to its decay phase.
                if ( !Input.GetButton("Horizontal") && Input.GetButtonUp("Horizontal")  ) {
                    horizButtonDown = false;
                    accelHorizIndex++;
                }
                
                if ( Input.GetButtonDown("Vertical") && !vertButtonDown  ) {
                    vertButtonDown = true;
                    accelVertIndex++;
                    StartCoroutine_Auto(AccelerateVerticalAxis(accelVertIndex ));
                }
               
                if ( !Input.GetButton("Vertical") && Input.GetButtonUp("Vertical")  ) {
                    vertButtonDown = false;
                    accelVertIndex++;
                }
                
                // Labels refresh only while an axis is moving, showing one decimal and the
                // generation count.
                if ( keyboardXRotation || keyboardYRotation  ) {
                   horizText.text = "Horiz = " + dX.ToString("#,##0.0") + " , count = " + accelHorizIndex.ToString();
                   vertText.text  = "Vert = " + dY.ToString("#,##0.0") + " , count = " + accelVertIndex.ToString();
                }
                yield return 0;
                
            } // while (true)
        } // while (true)
    } //  IEnumerator KeyboardRotate()
           

    public IEnumerator AccelerateHorizontalAxis( int callIndex ) {
        
        float startTime;
        float deltaTime=0f;
        float transitionTimeCount;
        float inputAxisValue;

        keyboardXRotation = true;

        // In the hold phase each frame adds input times sensitivity times real elapsed time,
        // clamped to -1..1; with sensitivity 1, holding for 0.5 s gives dX 0.5.
        while ( callIndex == accelHorizIndex ) {
            startTime = Time.realtimeSinceStartup;
            yield return null;
            deltaTime = Time.realtimeSinceStartup - startTime;
           
            inputAxisValue = Input.GetAxisRaw("Horizontal");
            if (Mathf.Approximately(inputAxisValue, 0.0f)) {
                dX += -Mathf.Sign(dX) * axisGravity * deltaTime; 
            } else {
                dX += inputAxisValue * axisSensitivity * deltaTime;
                dX = Mathf.Clamp(dX, 1.0f * -1.0f, 1.0f);
            }
        }
        // The release bumped the shared index by one, so this local increment makes the two match
        // again and lets the decay run; a new press bumps it again and cuts the decay short.
        callIndex++;
        // Decay lasts |dX| / axisGravity seconds, so 0.6 at gravity 1 takes 0.6 s.
        transitionTimeCount = Mathf.Abs(dX) / axisGravity;

        while ( transitionTimeCount > float.Epsilon && callIndex == accelHorizIndex ) {
            startTime = Time.realtimeSinceStartup;
            yield return null;
            deltaTime = Time.realtimeSinceStartup - startTime;
            transitionTimeCount -= deltaTime;
            dX += -Mathf.Sign(dX) * axisGravity * deltaTime;                             
        }
        // Only a coroutine that still owns the axis snaps dX to exactly zero and clears the flag.
        if ( callIndex == accelHorizIndex ) {
            dX = 0f;
            keyboardXRotation = false;
        }
    }
    
    /// <summary>
    /// Same steps as AccelerateHorizontalAxis, applied to dY, accelVertIndex and keyboardYRotation.
    /// </summary>
    public IEnumerator AccelerateVerticalAxis( int callIndex ) {

        float startTime;
        float deltaTime=0f;
        float transitionTimeCount;
        float inputAxisValue;

        keyboardYRotation = true;

        while ( callIndex == accelVertIndex ) {
            startTime = Time.realtimeSinceStartup;
            yield return null;
            deltaTime = Time.realtimeSinceStartup - startTime;
            inputAxisValue = Input.GetAxisRaw("Vertical");

            if (Mathf.Approximately(inputAxisValue, 0.0f)) {
                dY += -Mathf.Sign(dY) * axisGravity * deltaTime; 
            } else {
                dY += inputAxisValue * axisSensitivity * deltaTime;
                dY = Mathf.Clamp(dY, 1.0f * -1.0f, 1.0f);
            }
        }
        callIndex++;
        transitionTimeCount = Mathf.Abs(dY) / axisGravity;
           
        while ( transitionTimeCount > float.Epsilon && callIndex == accelVertIndex ) {
            startTime = Time.realtimeSinceStartup;
            yield return null;
            deltaTime = Time.realtimeSinceStartup - startTime;
            transitionTimeCount -= deltaTime;
            dY += -Mathf.Sign(dY) * axisGravity * deltaTime;     
        }
        if ( callIndex == accelVertIndex ) {
            dY = 0f;
            keyboardYRotation = false;
        }
    }
    
}    // end of class rawInputScript
