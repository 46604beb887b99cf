/*
 * Each frame writes enemyListScript.aliveEnemyCount into the assigned GUI text.
 */
using System;
using UnityEngine;

[System.Serializable]
public class timeScaleIndicator : MonoBehaviour
{
    public GUIText indicator;

    public void Update() {
      indicator.text = "num enemies = " + enemyListScript.aliveEnemyCount;
    }
}    // end of class timeScaleIndicator
