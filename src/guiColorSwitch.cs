/*
 * Each click sets the GUI texture's alpha to 1.5 minus its current alpha, so 1.0 and 0.5
 * alternate.
 */
using System;
using UnityEngine;


[System.Serializable]
public class guiColorSwitch : MonoBehaviour
{

    public void OnMouseDown() {
        var colorA = 1.5f - guiTexture.color.a;
        var newColor = guiTexture.color;
        newColor.a = colorA;
        guiTexture.color = newColor;
    }
    
}    // end of class guiColorSwitch
