/*
 * Turns an enemy's indicator on when its collider enters this trigger and off when it exits. This
 * applies only to objects tagged "enemy" whose Pathwalk exists and is still alive.
 */
using System;
using UnityEngine;

[Serializable]
public class fireAimerScript : MonoBehaviour
{
    public void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("enemy"))
        {
            Pathwalk pathwalk = (Pathwalk)other.GetComponent(typeof(Pathwalk));
            // Dead or missing walkers are skipped, so a target that dies inside the trigger gets
            // no hide call from here.
            if ((bool)pathwalk && pathwalk.objectAlive)
            {
                pathwalk.ShowIndicator(true);
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("enemy"))
        {
            Pathwalk pathwalk = (Pathwalk)other.GetComponent(typeof(Pathwalk));
            if ((bool)pathwalk && pathwalk.objectAlive)
            {
                pathwalk.ShowIndicator(false);
            }
        }
    }
}
