/*
 * Tracks enemies inside this object's trigger volume and picks one of them as lastEnemy, which
 * elecTowerScript reads when entering first-person view. All state is static, so every instance
 * shares one list. Awake resets that list. Enter and exit events add or remove walkers, and each
 * change runs UpdateTargets. UpdateTargets keeps the live walkers, orders them by
 * MazeGenerator.pathNodeOrder and then pathGridOrder, and chooses the healthiest walker among
 * those tied at the front.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class enemyListScript : MonoBehaviour
{
    public static Pathwalk lastEnemy;
    public static Array enemyList;
    public static int aliveEnemyCount;
    public static Pathwalk[] aliveList;

    public void Awake()
    {
        lastEnemy = null;
        enemyList = new Array();
        aliveEnemyCount = 0;
    }

    public void OnTriggerEnter(Collider other)
    {
        Pathwalk item = null;
        if (other.CompareTag("enemy"))
        {
            item = (Pathwalk) other.GetComponent<Pathwalk>();
            // An enemy that is already listed is ignored, so duplicate trigger events add nothing.
            if (item)
            {
                foreach (Pathwalk enemy in enemyList)
                {
                    if (enemy == item)
                    {
                        return;
                    }
                }
                enemyList.Add(item);
                UpdateTargets();
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        Pathwalk target = null;
        if (other.CompareTag("enemy"))
        {
            target = (Pathwalk) other.GetComponent<Pathwalk>();
            if ((bool) target)
            {
                RemoveTarget(target);
            }
        }
    }

    public void RemoveTarget(Pathwalk target)
    {
        var index = 0;
        // Breaking right after RemoveAt avoids enumerating the changed list. A walker that is not
        // listed leaves everything unchanged.
        foreach (Pathwalk walk in enemyList)
        {
            if (walk == target)
            {
                enemyList.RemoveAt(index);
                UpdateTargets();
                break;
            }
            index++;
        }
    }

    public static void UpdateTargets()
    {
        Pathwalk maxEnemy = null;
        var index = 0;
        // Destroyed or dead walkers are filtered out here but stay in enemyList until they leave
        // the trigger.
        aliveList = GenerateAliveList(enemyList);
        aliveEnemyCount = aliveList.Length;
        switch (aliveEnemyCount)
        {
            case 0:
                lastEnemy = null;
                break;
            case 1:
                lastEnemy = aliveList[0];
                break;
            default:
            {
                // Bubble sort, ascending by pathNodeOrder. Each pass settles the largest remaining
                // value at the end, so i shrinks by one per pass.
                var i = aliveEnemyCount;
                var swapped = true;
                while (swapped)
                {
                    i--;
                    swapped = false;
                    index = 0;
                    while (index < i)
                    {
                        if (MazeGenerator.pathNodeOrder[aliveList[index].gridIndex] > MazeGenerator.pathNodeOrder[aliveList[index + 1].gridIndex])
                        {
                            maxEnemy = aliveList[index];
                            aliveList[index] = aliveList[index + 1];
                            aliveList[index + 1] = maxEnemy;
                            swapped = true;
                        }
                        index++;
                    }
                }
                i = aliveEnemyCount;
                swapped = true;
                // The second pass swaps only neighbours with equal pathNodeOrder, ordering them by
                // pathGridOrder without disturbing the first ordering. For example, nodes [5,2,2]
                // with grids 7 and 3 for the two 2s become [2(7),2(3),5] after the first pass and
                // [2(3),2(7),5] after this one.
                while (swapped)
                {
                    i--;
                    swapped = false;
                    index = 0;
                    while (index < i)
                    {
                        if (MazeGenerator.pathNodeOrder[aliveList[index].gridIndex] == MazeGenerator.pathNodeOrder[aliveList[index + 1].gridIndex])
                        {
                            if (MazeGenerator.pathGridOrder[aliveList[index].gridIndex] > MazeGenerator.pathGridOrder[aliveList[index + 1].gridIndex])
                            {
                                maxEnemy = aliveList[index];
                                aliveList[index] = aliveList[index + 1];
                                aliveList[index + 1] = maxEnemy;
                                swapped = true;
                            }
                        }
                        index++;
                    }
                }
                var shortList = GenerateShortList(aliveList);
                // bestHealth starts below zero, so the first walker with non-negative relHealth
                // wins. Later ties keep the earlier walker because the comparison is strict.
                var bestHealth = -1f;
                foreach (Pathwalk walk in shortList)
                {
                    if (walk.relHealth > bestHealth)
                    {
                        bestHealth = walk.relHealth;
                        lastEnemy = walk;
                    }
                }
                break;
            }
        }
    }

    public static Pathwalk[] GenerateAliveList(Array workList)
    {
        var array = new Array();
        foreach (Pathwalk walk in workList)
        {
            // The bool cast also drops walkers whose objects have been destroyed.
            if ((bool) walk && walk.objectAlive)
            {
                array.Add(walk);
            }
        }
        return (Pathwalk[]) array.ToBuiltin(typeof(Pathwalk));
    }

    public static Pathwalk[] GenerateShortList(Pathwalk[] workList)
    {
        var array = new Array();
        // The list must be non-empty. UpdateTargets calls this only with two or more walkers.
        var firstNode = MazeGenerator.pathNodeOrder[workList[0].gridIndex];
        var firstGrid = MazeGenerator.pathGridOrder[workList[0].gridIndex];
        var index = 0;
        var count = workList.Length;
        while (index < count)
        {
            if (MazeGenerator.pathNodeOrder[workList[index].gridIndex] == firstNode && MazeGenerator.pathGridOrder[workList[index].gridIndex] == firstGrid)
            {
                array.Add(workList[index]);
            }
            else
            {
                // Because the list is sorted, every walker matching the first one is at the front,
                // so the scan stops at the first mismatch.
                break;
            }
            index++;
        }
        return (Pathwalk[]) array.ToBuiltin(typeof(Pathwalk));
    }
}
