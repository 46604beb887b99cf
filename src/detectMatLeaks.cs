using System;
using UnityEngine;
using System.Collections;

// this script writes the number of materials in the scene, when "l" is pressed.

[System.Serializable]
public class detectMatLeaks : MonoBehaviour
{
    public int numMaterials = 10; // the number of material names to display
    public bool continuousUpdate = false; // update every frame
    
    Material[] matList;
    int matListLength = 0;
    
    
    /// <summary>
    /// Polls once per frame; the list is refreshed only while "l" is held or continuous updates are
    /// on, so the count shown is from the last refresh.
    /// </summary>
    public IEnumerator Start() {
        while (true) {
            if (continuousUpdate || Input.GetKey ("l")) {
                matList = (Material[]) FindObjectsOfType (typeof(Material));
                matListLength = matList.Length;
            }
            yield return 0;
        }
    }
    
    public void OnGUI() {
        if (continuousUpdate || Input.GetKey ("l")) {
            GUILayout.Label ("Materials " + matListLength);
            
            // Never lists more than numMaterials names, and never past the end of the array.
            var numMatNames = Mathf.Min(matListLength, numMaterials);
            
            for (int i=0; i < numMatNames; i++ ) {
                string output;
                
                // A material destroyed since the last refresh tests false, so "--" stands in for
                // its name.
                if (matList[i]) {
                    output = matList[i].name;
                } else {
                    output = "--";
                }
                GUILayout.Label ( output );
            }
        }
    }
    
}    // end of class detectMatLeaks
