/*
 * Logs String.Compare of the two inspector strings once, case-sensitively and then
 * case-insensitively; a negative result means strA sorts first.
 */
using System;
using UnityEngine;

[System.Serializable]
public class stringCompare : MonoBehaviour
{
    public string strA;
    public string strB;

    public void Start() {
      Debug.Log( "Case sensitive = " + String.Compare( strA, strB ) + ", Case insensitive = " + String.Compare( strA, strB, true ) );
    }
}    // end of class stringCompare
