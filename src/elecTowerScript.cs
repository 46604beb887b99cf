/*
 * Builds, and lets the player fire manually from, a tower that links to its partner towers with
 * electricity objects. Start spawns one electricity object per partner and records it in both
 * towers' electricityList, which SellTower and RemoveElectricity later use. MouseLook switches
 * first-person control on or off and bumps manualControlIndex, which serves as a generation token.
 * The ClickToExit and ManualControl coroutines loop only while their captured index still matches
 * that token, so any toggle ends the older pair. ClickToExit keeps manualTarget and manualHit
 * updated each frame, and ManualAttack reads them when firing.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class elecTowerScript : transparencyControl
{
    public float explosionForce;
    public float explosionDepth;
    public float electricityYOffset;
    public GameObject electricityPrefab;
    public float relManualInterval;
    public float relManualDamage;
    public float shakeVelocity;
    public float shakeTime;
    public GameObject[] towerColliders;
    public accelLookScript accelLookInstance;
    public Transform audioTransform;
    public AudioSource towerAudio;
    public LayerMask rayMask;
    public GameObject sparks;
    public GameObject trail;
    [HideInInspector]
    public Array electricityList;
    [HideInInspector]
    public Transform thisTransform;
    private bool fpsControls;
    private int manualControlIndex;
    private Pathwalk manualTarget;
    private RaycastHit manualHit;
    private bool manualBool;
    private bool attacking;
    private float manualInterval;

    public elecTowerScript()
    {
        explosionForce = 20f;
        explosionDepth = 0f;
        electricityYOffset = 0.2f;
        relManualInterval = 10f;
        relManualDamage = 0.5f;
        shakeVelocity = 0.2f;
        shakeTime = 0.2f;
    }

    public void Start()
    {
        thisTransform = transform;
        manualControlIndex = 0;
        attacking = false;
        manualBool = false;
        // The manual cooldown scales with this tower's attack interval, e.g. 10 × 0.8 gives 8.
        manualInterval = relManualInterval * Damage.attackInterval[attackNumber];
        electricityList = new Array();
        foreach (elecTowerScript elecTower in elecButtonScript.NeighborhoodPartners)
        {
            // The link sits at the midpoint between the two towers, raised by electricityYOffset,
            // and faces the partner.
            var position = 0.5f * (elecTower.thisTransform.position + thisTransform.position) + (electricityYOffset * Vector3.up);
            var rotation = Quaternion.LookRotation(elecTower.thisTransform.position - thisTransform.position);
            var go = (GameObject) Instantiate(electricityPrefab, position, rotation);
            var elec = (electricity) go.GetComponent(typeof(electricity));
            // Both towers hold the same link, so either tower can tear it down when it is sold.
            elec.elecTowerList = new Array(this, elecTower);
            elecTower.electricityList.Add(elec);
            electricityList.Add(elec);
            elec.SetUpgradeLevel(attackNumber, elecTower.attackNumber);
            elec.Initialize();
        }
    }

    public override System.Collections.IEnumerator SellTower(bool upgrade)
    {
        // Each link is asked to drop this tower before the object is destroyed.
        foreach (electricity elec in electricityList)
        {
            elec.StartCoroutine_Auto(elec.RemoveTower(this));
        }
        // Frees the grid cell so another tower can be placed there.
        sceneControllerScript.gridAvailable[gridIndex] = true;
        Destroy(gameObject);
        return null;
    }

    public void RemoveElectricity(electricity removedElec)
    {
        var index = 0;
        // Removes only the first match. Breaking straight after RemoveAt stops the loop from
        // enumerating the changed list.
        foreach (electricity elec in electricityList)
        {
            if (elec == removedElec)
            {
                electricityList.RemoveAt(index);
                break;
            }
            index++;
        }
    }

    public System.Collections.IEnumerator ManualControl(int callIndex)
    {
        angleIndicatorScript.ai.StartOscillateCharge();
        // The loop ends when first-person mode is left or a newer MouseLook call raises
        // manualControlIndex.
        while (fpsControls && (callIndex == manualControlIndex))
        {
            // A fresh press while accelLookScript.exit is set belongs to ClickToExit, which exits
            // the view, so it does not fire. A held button fires repeatedly once each cooldown
            // ends.
            if (Input.GetButton("Fire1") && (!Input.GetButtonDown("Fire1") || !accelLookScript.exit) && manualBool && !attacking && !sceneControllerScript.paused)
            {
                // Waiting for the whole attack, cooldown included, keeps shots from overlapping.
                yield return StartCoroutine_Auto(ManualAttack());
                continue;
            }
            yield return null;
        }
    }

    public System.Collections.IEnumerator ManualAttack()
    {
        attacking = true;
        angleIndicatorScript.ai.StartCoroutine_Auto(angleIndicatorScript.ai.UpdateCharge(manualInterval));
        CameraShake.cs.StartCoroutine_Auto(CameraShake.cs.ShakeCamera(fpsTransform.position, shakeTime, shakeVelocity));
        // The sound, trail and sparks play at a point one unit in front of the first-person view.
        audioTransform.position = fpsTransform.position + fpsTransform.TransformDirection(Vector3.forward);
        towerAudio.PlayOneShot(towerAudio.clip);
        Instantiate(trail, audioTransform.position, fpsTransform.rotation);
        towerInfo.PerfectSparks(sparks, manualHit);
        // Damage is dealt only when the ray currently rests on a live enemy. Without one, the shot
        // is purely cosmetic.
        if ((bool) manualTarget && manualTarget.objectAlive)
        {
            var aimDir = fpsTransform.TransformDirection(Vector3.forward);
            // The damage matrix is read as rows of numTowers entries. The target's damageNumber
            // picks the row and this tower's attackNumber picks the column.
            var index = (sceneControllerScript.numTowers * manualTarget.damageNumber) + attackNumber;
            // For example, 0.5 × 10 × 3 = 15. A result that rounds to 0 is raised to 1.
            var amount = Mathf.Max(1, Mathf.RoundToInt((relManualDamage * relManualInterval) * Damage.damageMatrix[index]));
            // The force originates one unit behind the target along the aim direction.
            manualTarget.ApplyDamage(amount, explosionForce, manualTarget.thisTransform.position - aimDir, 0f, explosionDepth);
        }
        var elapsed = 0f;
        // The cooldown adds Time.deltaTime once per fixed-update wait until manualInterval is
        // reached.
        while (elapsed < manualInterval)
        {
            elapsed += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        attacking = false;
    }

    public override void MouseLook(bool state)
    {
        // Repeated calls with the same state do nothing, so the coroutines are not started twice.
        if (fpsControls != state)
        {
            fpsControls = state;
            accelLookInstance.MouseLook(state);
            // Incrementing even when leaving invalidates any running ManualControl and ClickToExit
            // loops.
            manualControlIndex++;
            if (state)
            {
                StartCoroutine_Auto(ClickToExit(manualControlIndex));
                StartCoroutine_Auto(ManualControl(manualControlIndex));
            }
        }
    }

    public System.Collections.IEnumerator ClickToExit(int callIndex)
    {
        // The layer of the first collider is the one restored to all of them at the end.
        var layer = towerColliders[0].layer;
        foreach (GameObject towerCollider in towerColliders)
        {
            // Layer 2 is Unity's Ignore Raycast layer. It keeps the tower's own colliders from
            // blocking the camera ray.
            towerCollider.layer = 2;
        }
        while (fpsControls && (callIndex == manualControlIndex))
        {
            // manualBool records whether anything within 100 units was hit. ManualControl requires
            // it before firing.
            manualBool = UnityEngine.Physics.Raycast(sceneControllerScript.CameraRay(), out manualHit, 100f, rayMask.value);
            if (manualBool && manualHit.collider.CompareTag("enemy"))
            {
                // An enemy that is hit but not alive is treated like a miss.
                manualTarget = (Pathwalk) manualHit.collider.GetComponent(typeof(Pathwalk));
                if (manualTarget.objectAlive)
                {
                    angleIndicatorScript.ai.LockOnTarget(manualTarget);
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
            if (Input.GetButtonDown("Fire1") && accelLookScript.exit)
            {
                sceneControllerScript.sc.StartCoroutine_Auto(sceneControllerScript.sc.ExitFirstPersonView());
            }
            yield return null;
        }
        // The lock is cleared and the layers are restored, whichever way the loop ended.
        manualTarget = null;
        angleIndicatorScript.ai.LockLost();
        foreach (GameObject towerCollider in towerColliders)
        {
            towerCollider.layer = layer;
        }
    }

    public override void EnterFirstPersonView()
    {
        if ((bool) enemyListScript.lastEnemy && enemyListScript.lastEnemy.objectAlive)
        {
            // The view aims where the current lastEnemy is predicted to be after the transition
            // time. With no live enemy, it faces the maze start marker.
            towerInfo.AimUsingPrediction(fpsTransform, enemyListScript.lastEnemy, sceneControllerScript.transitionTime);
        }
        else
        {
            fpsTransform.LookAt(sceneControllerScript.mazeInfo.startMarkerTransform);
        }
    }
}
