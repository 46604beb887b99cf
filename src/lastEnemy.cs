/*
 * Each frame, shows this renderer at enemyListScript.lastEnemy's position while that enemy is
 * alive. It hides it when there is no such enemy or it has died, and a hidden marker stays where
 * it was last placed.
 */
using UnityEngine;

[System.Serializable]
public class lastEnemy : MonoBehaviour
  {
    public void Update()
      {
        if (enemyListScript.lastEnemy)
            {
                if (enemyListScript.lastEnemy.objectAlive)
                    {
                        renderer.enabled = true;
                        transform.position = enemyListScript.lastEnemy.transform.position;
                    }
                else
                    {
                        renderer.enabled = false;
                    }
            }
        else
            {
                renderer.enabled = false;
            }
      }
    
  }
