/*
 * Draws a test panel whose buttons start, pause, continue or zoom the shared Countdown.cd. It also
 * publishes the real frame delta to gameControllerScript.realTimeDelta. ExecuteInEditMode runs
 * Update and OnGUI in the editor too.
 */
using System;
using UnityEngine;
using System.Collections;

[ExecuteInEditMode()]
[System.Serializable]
public class testCounter : MonoBehaviour
{
    public float countDownTime   = 9.9f;
    public float hOffset         =  0.0f;
    public float vOffset         =  0.0f;
    float previousTime;

    public void Start() {
        previousTime = Time.realtimeSinceStartup;
    }

    public void Update() {
        gameControllerScript.realTimeDelta = Time.realtimeSinceStartup - previousTime;
        previousTime = Time.realtimeSinceStartup;
    }

    public void OnGUI() {
        
        // The group's top-left corner sits at the screen centre minus the offsets, so with zero
        // offsets on a 1920x1080 screen the 200x200 box starts at (960, 540).
        GUI.BeginGroup(new Rect(Screen.width/2-hOffset, Screen.height/2-vOffset, 200, 200)); // begin group
        GUI.backgroundColor = Color.white; // Sets background color to white
        GUI.Box(new Rect(0,0,200,200 ),string.Empty);
        
        if ( GUI.Button( new Rect( 55, 30, 90, 25 ), "Start Count") ) {
           StartCoroutine_Auto(StartNewCount());
        }
        
        if ( GUI.Button( new Rect( 55, 60, 90, 25 ), "Pause") ) {
           Countdown.cd.StopCountDown();
        }
        
        if ( GUI.Button( new Rect( 55, 90, 90, 25 ), "Continue") ) {
           Countdown.cd.StartCoroutine_Auto(Countdown.cd.CountDown());
        }
        
        if ( GUI.Button( new Rect( 55, 120, 90, 25 ), "Start Wave") ) {
           Countdown.cd.StopCountDown();
           Countdown.cd.StartCoroutine_Auto(Countdown.cd.ZoomCounter( false ));
        }
        
        GUI.EndGroup(); // finish group
    }

    public IEnumerator StartNewCount() {
      Countdown.cd.ResetCounter( countDownTime );
      // Yielding the started coroutine waits for the zoom-in to finish, so CountDown begins only
      // after it; the coroutines run on Countdown.cd rather than on this object.
      yield return Countdown.cd.StartCoroutine_Auto(Countdown.cd.ZoomCounter( true ));
      Countdown.cd.StartCoroutine_Auto(Countdown.cd.CountDown());
    }
}    // end of class testCounter
