/*
 * Logs a running total every physics step that another collider stays inside this trigger, so one
 * visit produces many log lines.
 */
using System;
using UnityEngine;

[System.Serializable]
public class triggerTestScript : MonoBehaviour
{
    private int numCalls;

    public void Awake() {
      numCalls = 0;
      }

    public void OnTriggerStay( Collider other ) {
        numCalls++;
        Debug.Log( other.name + " entered the trigger of "  +  gameObject.name + ". " 
                   + gameObject.name +  " has been triggered " + numCalls + " times in total.");
    }    
}    // end of class triggerTestScript
