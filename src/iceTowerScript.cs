using UnityEngine;
using System.Collections;

[System.Serializable]
public class iceTowerScript : basicTowerScript
{
  public int numMissiles = 6;
  public float verticalOffset = 0; //Move Y component of instantiation position.
  public float initialDistance = .5f; //How far from the tower should an instantiated missile start.
  public float initialAngle = 45;
  public GameObject missile;  //Missile prefab.
  public LayerMask rayMask;
  public GameObject towerCollider;
  public accelLookScript accelLookInstance;

  private Pathwalk[] sortedEnemies;
  private float angleDelta;
  private bool fpsControls;
  private int autoControlIndex;
  private int manualControlIndex;
  private bool attacking;
  private Vector3 instPosition;
  private Pathwalk manualTarget;  //Target of player in first person view.
  private AudioSource towerAudio;

  //Called at the end of tower construction.
  public void Start ()
  {
    enemyList = new UnityScript.Lang.Array();
    attacking = false;
    fpsControls = false;
    // One slot per missile around the tower in degrees, e.g. 6 missiles give 60. Every spawn angle
    // below is a multiple of this step.
    angleDelta = 360f / numMissiles;
    autoControlIndex = 0;
    manualControlIndex = 0;
    instPosition = transform.position + verticalOffset * Vector3.up;
    towerAudio = audio;
    UpdateTargets();
  }

  //Override mouse look of tower.
  public override void MouseLook(bool state)
  {
    if (fpsControls != state)
    {
      fpsControls = state;

      accelLookInstance.MouseLook(state);

      //Update indexing that terminates coroutines.
      manualControlIndex++;
      autoControlIndex++;
      if (state == true)
      {
        StartCoroutine(ClickToExit(manualControlIndex));
        StartCoroutine(ManualControl(manualControlIndex));
      }
      else StartCoroutine(AutoControl(autoControlIndex));
    }
  }

  //Coroutine occuring during first person view.
  public IEnumerator ManualControl(int callIndex)
  {
    angleIndicatorScript.ai.StartOscillateCharge();

    while(fpsControls && callIndex == manualControlIndex)
    {
      if (manualTarget)
      {
        if (manualTarget.objectAlive)
        {
          //Fire while held, unless the click exits first person view.
          if (Input.GetButton("Fire1") &&
          !(Input.GetButtonDown("Fire1") && accelLookScript.exit == true) &&
          !attacking && !sceneControllerScript.paused)
            yield return StartCoroutine(ManualAttack());
          else
            yield return null;
        }
        else
          yield return null;
      }
      else
        yield return null;  //Instead of Update.
    }
  }

  //Coroutine that tracks the aimed target and activates another coroutine to exit first person view.
  public IEnumerator ClickToExit(int callIndex)
  {
    RaycastHit hit;
    int towerColliderLayer = towerCollider.layer;   //Store old tower collider and then
    // Layer 2 is Unity's Ignore Raycast layer. Moving the tower's own collider there stops the aim
    // ray from hitting the tower.
    towerCollider.layer = 2;                        //set to ignore raycast.

    //Continue coroutine while in first person view.
    while(fpsControls && callIndex == manualControlIndex)
    {
      if (Physics.Raycast(sceneControllerScript.CameraRay(), out hit, 100.0f, rayMask.value))
      {
        if (hit.collider.CompareTag("enemy"))
        {
          manualTarget = (Pathwalk) hit.collider.GetComponent(typeof(Pathwalk));

          // A collider tagged enemy can belong to a dying enemy. Locking onto it is refused.
          if (manualTarget.objectAlive)
            angleIndicatorScript.ai.LockOnTarget(manualTarget);
          else
          {
            manualTarget = null;
            angleIndicatorScript.ai.LockLost();
          }
        }
        else
        {
          manualTarget = null;
          angleIndicatorScript.ai.LockLost();
        }
      }
      else
      {
        manualTarget = null;
        angleIndicatorScript.ai.LockLost();
      }

      //Exit fps if firing when moused is unlocked.
      if (Input.GetButtonDown("Fire1") &&
      accelLookScript.exit == true)
          sceneControllerScript.sc.StartCoroutine(sceneControllerScript.sc.ExitFirstPersonView());

      yield return null;  //Instead of Update.
    }

    manualTarget = null;
    angleIndicatorScript.ai.LockLost();
    // Runs only after the loop ends, so the tower collider stays ignored for the whole first
    // person session.
    towerCollider.layer = towerColliderLayer; //Replace original tower collider layer.
  }

  //Generalized update that sorts enemies in order of priority.
  public override void UpdateTargets()
  {
    //Get list of living enemies.
    sortedEnemies = enemyListScript.GenerateAliveList(enemyList);

    //Sort the only list of living enemies.
    int livingCount = sortedEnemies.Length;
    int j = 0;
    // With zero or one living enemy the list is already in order. The sort is still run for the
    // restart below.
    if (livingCount > 1)
    {
      //Bubble sort enemies into order of node and then grid index.
      for (int i = livingCount; i > 0; i-=1)
      {
        for (j = 0; j < (i - 1); j+=1)
        {
          if (MazeGenerator.pathNodeOrder[sortedEnemies[j].gridIndex]
            > MazeGenerator.pathNodeOrder[sortedEnemies[j+1].gridIndex])
          {
            //Swap two enemies in list.
            Pathwalk temp = sortedEnemies[j];
            sortedEnemies[j] = sortedEnemies[j+1];
            sortedEnemies[j+1] = temp;
          }
        }
      }

      // Second pass reorders by grid order only among enemies that share a node, so the node order
      // from the first pass is kept.
      for (int i = livingCount; i > 0; i-=1)
      {
        for (j = 0; j < (i - 1); j+=1)
        {
          if (MazeGenerator.pathNodeOrder[sortedEnemies[j].gridIndex]
            == MazeGenerator.pathNodeOrder[sortedEnemies[j+1].gridIndex])
          {
            if (MazeGenerator.pathGridOrder[sortedEnemies[j].gridIndex]
              > MazeGenerator.pathGridOrder[sortedEnemies[j+1].gridIndex])
            {
              //Swap two enemies in list.
              Pathwalk temp = sortedEnemies[j];
              sortedEnemies[j] = sortedEnemies[j+1];
              sortedEnemies[j+1] = temp;
            }
          }
        }
      }

      // Third pass puts lower relHealth first among enemies on the same node and grid cell.
      for (int i = 0; i < livingCount - 1; i+=1)
      {
        for (j = i + 1; j < livingCount; j+=1)
        {
          if (MazeGenerator.pathNodeOrder[sortedEnemies[j].gridIndex]
            == MazeGenerator.pathNodeOrder[sortedEnemies[i].gridIndex])
          {
            if (MazeGenerator.pathGridOrder[sortedEnemies[j].gridIndex]
              == MazeGenerator.pathGridOrder[sortedEnemies[i].gridIndex])
            {
              if (sortedEnemies[i].relHealth > sortedEnemies[j].relHealth)
              {
                //Swap two enemies in list.
                Pathwalk temp = sortedEnemies[i];
                sortedEnemies[i] = sortedEnemies[j];
                sortedEnemies[j] = temp;
              }
            }
          }
        }
      }
    }

    // Each refresh restarts auto firing under a new index, and the old AutoControl loop stops on
    // its next check.
    if (!fpsControls)
    {
      autoControlIndex++;
      StartCoroutine(AutoControl(autoControlIndex));
    }
  }

  public IEnumerator AutoControl(int callIndex)
  {
    //Continue coroutine while this call is current and not in first person view.
    while(callIndex == autoControlIndex && fpsControls == false)
    {
      //If an enemy remains, wait for tower to not be attacking.
      if (sortedEnemies.Length > 0)
      {
        // A destroyed Unity object tests false here even though the array entry is not null.
        if (sortedEnemies[0])
        {
          // The attacking flag blocks a new volley until the reload in the current one has
          // finished.
          if (sortedEnemies[0].objectAlive && (attacking == false))
            yield return StartCoroutine(HomingAttack());
          else
            yield return new WaitForFixedUpdate();
        }
        else
          yield return new WaitForFixedUpdate();
      }
      else
        yield return new WaitForFixedUpdate();  //One frame wait until script is updated.
    }
  }

  //Corouting to spawn a missile targeted at best enemy, then wait for reload.
  public IEnumerator HomingAttack()
  {
    // Set before any yield so that neither control loop can start an overlapping volley.
    attacking = true;

    //Count living enemies.
    int j = 0;
    // Entries may have died or been destroyed since the last sort, so only living ones are counted
    // and served.
    for (int i = 0; i < sortedEnemies.Length; i++)
      if (sortedEnemies[i] && sortedEnemies[i].objectAlive)
        j++;


    //Aim right at only one enemy calculate missile heading angle.
    //Use delta normalized vector in forward-facing x-z plane.
    Vector3 deltaVector = sortedEnemies[0].transform.position - transform.position;
    // Flattening to the x-z plane keeps the heading angle independent of height differences.
    deltaVector.y = 0;
    float spawnAngle;
    //Similar algorithm for the four shot generation, but with standard keypad orientation.
    if (numMissiles == 2)
    {
      spawnAngle = Vector3.Angle(Vector3.forward, deltaVector);
      // Snaps the heading to the nearest missile slot. E.g. 100 degrees with a 60 degree step
      // rounds to 2 slots, which is 120. A negative x turns this into -120.
      spawnAngle = Mathf.Round(spawnAngle/angleDelta);
      spawnAngle *= Mathf.Sign(deltaVector.x) * angleDelta;
    }
    else if (numMissiles == 4)
    {
      // Angles are measured from the forward-right diagonal, so the slots sit on the diagonals.
      // The 45 added below brings the heading back into the tower's frame.
      spawnAngle = Vector3.Angle(Vector3.forward + Vector3.right, deltaVector);
      spawnAngle = Mathf.Round(spawnAngle/angleDelta);
      spawnAngle *= Mathf.Sign(deltaVector.x) * angleDelta;
      spawnAngle += 45;
    }
    else if (numMissiles == 6)
    {
      spawnAngle = Vector3.Angle(Vector3.forward, deltaVector);
      spawnAngle = Mathf.Round(spawnAngle/angleDelta);
      spawnAngle *= Mathf.Sign(deltaVector.x) * angleDelta;
    }
    else  //Otherwise, let the generator stagger missiles at each.
    {
      spawnAngle = Vector3.Angle(Vector3.forward, deltaVector);
      spawnAngle *= Mathf.Sign(deltaVector.x);
    }

    //Use the target's forward direction to determine offset direction for
    //number of shots evenly divided by shot count.
    Vector3 targetVector = sortedEnemies[0].transform.TransformDirection(Vector3.forward);
    // The sign of the cross product's y says which side the target is heading toward relative to
    // the tower. Later missiles step around the circle in that direction.
    float crossProduct = Vector3.Cross(deltaVector, targetVector).y;
    crossProduct = Mathf.Sign(crossProduct); //Normalize
    // Missiles are shared out among the j living enemies, and the earliest-sorted ones take the
    // leftovers. E.g. 6 missiles and 4 enemies give 1 each with remainder 2, so the first two
    // enemies get 2 missiles.
    int missilesPerEnemy = (int) Mathf.Floor(numMissiles/j);
    int remainder = numMissiles % j;

    //Instantiate a missile aimed at first enemy.
    //Rotate missile directions across all living enemies.
    for (int i = 0; i < sortedEnemies.Length; i++)
      if (sortedEnemies[i] && sortedEnemies[i].objectAlive)
      {
        int missileCount = missilesPerEnemy;
        if (remainder > 0)
        {
          missileCount++;
          remainder--;
        }

        for (int k = 0; k < missileCount; k++)
        {
          GameObject m = (GameObject) Instantiate(missile, instPosition, Quaternion.identity);
          ((missileScript) m.GetComponent(typeof(missileScript)))
          .Initialize(sortedEnemies[i], attackNumber);

          //Rotate accordingly.
          ((missileScript) m.GetComponent(typeof(missileScript)))
          .thisTransform.Rotate(spawnAngle * Vector3.up);
          ((missileScript) m.GetComponent(typeof(missileScript)))
          .thisTransform.Rotate(initialAngle * Vector3.right);
          ((missileScript) m.GetComponent(typeof(missileScript)))
          .thisTransform.Translate(Vector3.forward * initialDistance);

          //Rotate angle for first spot on circle.
          spawnAngle -= crossProduct * angleDelta;
        }
      }

    towerAudio.Play();

    //Out shot interval.
    yield return StartCoroutine(WaitForShotTime(RenteRa.RandomPause(Damage.attackInterval[attackNumber])));

    //Allow a new volley of shots to appear.
    attacking = false;
  }

  public IEnumerator WaitForShotTime(float duration)
  {
    float i = 0;
    // Elapsed frame time is summed while waiting on fixed updates, so the wait lasts about the
    // given seconds of game time.
    while (i < duration)
    {
      i += Time.deltaTime;
      yield return new WaitForFixedUpdate();
    }
  }


  public IEnumerator ManualAttack()
  {
    attacking = true;

    //Aim missile default direction based on first person camera direction.
    Vector3 shootVector = fpsTransform.TransformDirection(Vector3.forward).normalized;
    // Manual fire snaps the camera heading to a slot the same way as the six-missile auto shot.
    float spawnAngle = Vector3.Angle(Vector3.forward, shootVector);
    spawnAngle = Mathf.Round(spawnAngle/angleDelta);
    spawnAngle *= Mathf.Sign(shootVector.x) * angleDelta;

    //Instantiate evenly spread missiles.
    for (int i = 0; i < numMissiles; i++)
    {
      GameObject m = (GameObject) Instantiate(missile, instPosition, Quaternion.identity);
      ((missileScript) m.GetComponent(typeof(missileScript)))
      .Initialize(manualTarget, attackNumber);

      //Rotate n spaced missiles with initial missiles.
      ((missileScript) m.GetComponent(typeof(missileScript)))
      .thisTransform.Rotate(spawnAngle * Vector3.up);
      ((missileScript) m.GetComponent(typeof(missileScript)))
      .thisTransform.Rotate(initialAngle * Vector3.right);
      ((missileScript) m.GetComponent(typeof(missileScript)))
      .thisTransform.Translate(Vector3.forward * initialDistance);

      //Move to next square counterclockwise.
      spawnAngle -= angleDelta;
    }

    towerAudio.Play();
    // The indicator charge runs for the same interval as the reload wait below, so the display
    // matches when the tower can fire again.
    angleIndicatorScript.ai.StartCoroutine(
    angleIndicatorScript.ai.UpdateCharge(Damage.attackInterval[attackNumber]));

    //Out shot interval.
    yield return StartCoroutine(WaitForShotTime(Damage.attackInterval[attackNumber]));

    //Allow a new volley of shots to appear.
    attacking = false;
  }


  public override IEnumerator SellTower(bool upgrade)
  {
    sceneControllerScript.gridAvailable[gridIndex] = true;
    Destroy(gameObject);
    return null;
  }

  public override void EnterFirstPersonView()
  {
    // Charge level 1 lets the indicator show the tower as ready when entering the view.
    angleIndicatorScript.chargeLevel = 1; //Reset charge display of indicator.

    //Attempt to aim at current target.
    bool aimState = false;
    if (sortedEnemies.Length > 0)
    {
      // Aims ahead of the top-priority enemy by the transition time, so it is in view when the
      // camera arrives.
      if (sortedEnemies[0] && sortedEnemies[0].objectAlive)
      {
        towerInfo.AimUsingPrediction(fpsTransform,
        sortedEnemies[0], sceneControllerScript.transitionTime);
        aimState = true;
      }
    }

    //Otherwise aim toward nearest already killed enemy.
    if (!aimState)
    {
      if (enemyListScript.lastEnemy && enemyListScript.lastEnemy.objectAlive)
      {
        towerInfo.AimUsingPrediction(fpsTransform,
        enemyListScript.lastEnemy, sceneControllerScript.transitionTime);
        aimState = true;
      }

      //If all else fails aim at starting marker.
      if (!aimState)
      {
        // Used when no living target exists, so the camera never keeps a stale direction.
        fpsTransform.LookAt(sceneControllerScript.mazeInfo.startMarkerTransform);
      }
    }
  }
}
