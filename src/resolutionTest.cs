/*
 * When logResolutions is set, Start can log three resolution lists, and it then passes the current
 * screen size to ScreenMethods before calling Initialize. Each Fire1 press logs the current
 * resolution and the closest index that ScreenMethods finds in its appropriate list.
 */
using System;
using UnityEngine;

[System.Serializable]
public class resolutionTest : MonoBehaviour
{
    public bool logResolutions = false;

    public void Start() {
       if ( logResolutions ) {
           LogResolutions( "unsorted resolutions", Screen.resolutions );   
           LogResolutions( "sorted resolutions", ScreenMethods.GetSortedResolutions() );   
           LogResolutions( "appropriate resolutions", ScreenMethods.GetAppropriateList() );   
       }
 
       ScreenMethods.UpdatePixelRes( Screen.width , Screen.height );
 
       ScreenMethods.Initialize();
   }   // end of void Start()   
    
   public void Update() {
       if ( Input.GetButtonDown("Fire1") ) {
           Debug.Log( "Current resolution: width = " + Screen.currentResolution.width + ", height = "+Screen.currentResolution.height );
           Debug.Log( "Closest index = " + ScreenMethods.GetClosestIndex( ScreenMethods.GetAppropriateList() ) );
       }
   }   // end of void Update() {}
    
    
    
    
    /// <summary>
    /// Logs the header message, then one line per entry with width, height and refresh rate; an
    /// empty array logs only the header.
    /// </summary>
    public void LogResolutions( string message, Resolution[] curResolutions ) {
        
        
        Debug.Log( message );
        foreach ( Resolution curRes in curResolutions ) {
          Debug.Log( "width = " + curRes.width + ", height = " + curRes.height + ", rate = " + curRes.refreshRate );
        }
    }    // end of  void LogResolutions()

    
}    // end of class resolutionTest
