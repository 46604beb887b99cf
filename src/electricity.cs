/*
 * A tower effect that draws a flickering bolt by cycling its line renderers one at a time, damages
 * every living target in range on a timed loop, and fades the bolt's alpha between attack, idle
 * and zero. Initialize starts the frame cycle and asks UpdateTargets for work, and UpdateTargets
 * starts the paired FireWhenReady and FlickerLight loops. Both loops carry a generation number and
 * exit once StopAction or a new attack increments fireWhenReadyIndex. SetUpgradeLevel must set the
 * start and end tiers first, because damage, attack interval, colours and geometry all blend those
 * two tiers. RemoveTower unlinks the tower from its neighbours, waits for the fade to finish, then
 * destroys it.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class electricity : basicTowerScript
{
    public float explosionDepth;

    public float frameTime;

    public float alphaFadeRate;

    public float attackAlpha;

    public float idleAlpha;

    public ParticleEmitter sparksEmitter;

    public Transform sparksTransform;

    public ParticleAnimator sparksAnimator;

    public Light sparkLight;

    public float flickerInterval;

    public AudioClip appearSound;

    public LineRenderer[] lineRenderers;

    public Color minTintA;

    public Color maxTintA;

    public Color minTintB;

    public Color maxTintB;

    public Color minTintC;

    public Color maxTintC;

    public Vector3 positionA;

    public Vector3 positionB;

    public Vector3 positionC;

    public float widthA;

    public float widthB;

    public float widthC;

    [HideInInspector]
    public UnityScript.Lang.Array elecTowerList;

    /// <summary>
    /// Column index into Damage.damageMatrix and Damage.attackInterval for the start tier. It is
    /// set by SetUpgradeLevel, and attackNumEnd works the same way for the end tier.
    /// </summary>
    private int attackNumStart;

    private int attackNumEnd;

    private Color minTintStart;

    private Color maxTintStart;

    private Color minTintEnd;

    private Color maxTintEnd;

    /// <summary>
    /// Snapshot of living targets, refreshed by UpdateTargets and read anew by each FireWhenReady
    /// volley.
    /// </summary>
    private Pathwalk[] targetsInRange;

    private bool attacking;

    private Transform thisTransform;

    /// <summary>
    /// Generation counter shared by FireWhenReady and FlickerLight, which keep running only while
    /// it still equals the value they were started with.
    /// </summary>
    private int fireWhenReadyIndex;

    private int frame;

    private int numberOfFrames;

    private AudioSource towerAudio;

    /// <summary>
    /// Generation counter for AdjustAlpha, so a newer fade makes any older fade quit on its next
    /// step.
    /// </summary>
    private int adjustAlphaIndex;

    private float currentAlpha;

    private bool elecActive;

    /// <summary>
    /// True while the latest fade is running. RemoveTower waits on it before destroying the object.
    /// </summary>
    private bool adjustingAlpha;

    private float maxIntensity;

    /// <summary>
    /// Value LateUpdate writes to the light every frame. FlickerLight randomises it and StopAction
    /// resets it.
    /// </summary>
    private float intensityFactor;

    public electricity()
    {
        explosionDepth = 0f;
        // Five 60ths of a second, so the bolt switches renderer 12 times a second.
        frameTime = 5f / 60f;
        alphaFadeRate = 2f;
        attackAlpha = 0.35f;
        idleAlpha = 0.3f;
        flickerInterval = 0.25f;
        minTintA = new Color(0.4f, 0.4f, 0.4f, 1f);
        maxTintA = new Color(0.6f, 0.6f, 0.6f, 1f);
        minTintB = new Color(0.55f, 0.8f, 0.69f, 1f);
        maxTintB = new Color(0.64f, 1f, 0.84f, 1f);
        minTintC = new Color(0.74f, 0.5f, 0.77f, 1f);
        maxTintC = new Color(0.96f, 0.55f, 1f, 1f);
        positionA = new Vector3(0f, 0f, 0.5f);
        positionB = new Vector3(0f, 0f, 0.5f);
        positionC = new Vector3(0f, 0f, 0.5f);
        widthA = 1f;
        widthB = 1f;
        widthC = 1f;
    }

    public override void Initialize()
    {
        enemyList = new UnityScript.Lang.Array();
        thisTransform = transform;
        currentAlpha = 0f;
        adjustAlphaIndex = 0;
        fireWhenReadyIndex = 0;
        numberOfFrames = lineRenderers.Length;
        // Random starting frame. Every renderer is disabled below, and Cycleframes then enables
        // exactly one at a time.
        frame = UnityEngine.Random.Range(0, numberOfFrames);
        for (int i = 0; i < numberOfFrames; i++)
        {
            lineRenderers[i].enabled = false;
        }

        intensityFactor = sparkLight.intensity;
        // Flicker ceiling is twice the authored intensity, so StopAction's half of it restores the
        // authored value.
        maxIntensity = 2f * intensityFactor;
        attacking = false;
        towerAudio = audio;
        towerAudio.PlayOneShot(appearSound);
        elecActive = true;
        // Frame cycling runs until the object is destroyed.
        StartCoroutine_Auto(Cycleframes());
        // First target check. If no living targets are found, StopAction fades the bolt in to
        // idleAlpha.
        UpdateTargets();
    }

    /// <summary>
    /// Maps each tier number to tint set A, B or C, falling back to A for any other value. The
    /// start point's z is negated, so with positionA the bolt runs from z -0.5 to z +0.5 in local
    /// space.
    /// </summary>
    public void SetUpgradeLevel(int startNum, int endNum)
    {
        float startWidth;
        float endWidth;
        Vector3 startPosition;
        Vector3 endPosition;
        attackNumStart = startNum;
        attackNumEnd = endNum;
        if (startNum == Damage.electricA)
        {
            minTintStart = minTintA;
            maxTintStart = maxTintA;
            startWidth = widthA;
            startPosition = positionA;
        }
        else if (startNum == Damage.electricB)
        {
            minTintStart = minTintB;
            maxTintStart = maxTintB;
            startWidth = widthB;
            startPosition = positionB;
        }
        else if (startNum == Damage.electricC)
        {
            minTintStart = minTintC;
            maxTintStart = maxTintC;
            startWidth = widthC;
            startPosition = positionC;
        }
        else
        {
            minTintStart = minTintA;
            maxTintStart = maxTintA;
            startWidth = widthA;
            startPosition = positionA;
        }

        startPosition.z = -startPosition.z;
        if (endNum == Damage.electricA)
        {
            minTintEnd = minTintA;
            maxTintEnd = maxTintA;
            endWidth = widthA;
            endPosition = positionA;
        }
        else if (endNum == Damage.electricB)
        {
            minTintEnd = minTintB;
            maxTintEnd = maxTintB;
            endWidth = widthB;
            endPosition = positionB;
        }
        else if (endNum == Damage.electricC)
        {
            minTintEnd = minTintC;
            maxTintEnd = maxTintC;
            endWidth = widthC;
            endPosition = positionC;
        }
        else
        {
            minTintEnd = minTintA;
            maxTintEnd = maxTintA;
            endWidth = widthA;
            endPosition = positionA;
        }

        // All renderers share the same geometry, so whichever frame is showing matches.
        foreach (LineRenderer lineRenderer in lineRenderers)
        {
            lineRenderer.SetWidth(startWidth, endWidth);
            lineRenderer.SetPosition(0, startPosition);
            lineRenderer.SetPosition(1, endPosition);
        }

        // Light colour is the midpoint of the two tiers' bright tints.
        Color color = Color.Lerp(maxTintStart, maxTintEnd, 0.5f);
        sparkLight.color = color;
        Color[] colorKeys = sparksAnimator.colorAnimation;
        int keyCount = colorKeys.Length;
        for (int i = 0; i < keyCount; i++)
        {
            // Scales each key's colour by EaseOut of a value falling from 1 toward 0.5. For
            // example, with 5 keys, key 2 passes 1 - 0.5*2/5 = 0.8. Each key keeps its original
            // alpha.
            Color keyColor = RenteRa.EaseOut(1f - 0.5f * i / keyCount) * color;
            keyColor.a = colorKeys[i].a;
            colorKeys[i] = keyColor;
        }

        // The edited keys are written back so the animator receives them.
        sparksAnimator.colorAnimation = colorKeys;
    }

    /// <summary>
    /// Turning on re-evaluates targets. Turning off stops attacking and fades to fully transparent.
    /// </summary>
    public void Activate(bool state)
    {
        elecActive = state;
        if (state)
        {
            UpdateTargets();
        }
        else
        {
            StopAction(0f);
        }
    }

    public System.Collections.IEnumerator Cycleframes()
    {
        while (true)
        {
            lineRenderers[frame].enabled = false;
            // Round robin: with 3 renderers, frame 2 wraps to 0.
            frame = (frame + 1) % numberOfFrames;
            lineRenderers[frame].enabled = true;
            yield return new WaitForSeconds(frameTime);
        }
    }

    /// <summary>
    /// Moves currentAlpha toward the target at alphaFadeRate per second of
    /// gameControllerScript.realTimeDelta, clamped so it never overshoots. With rate 2, a fade from
    /// 0 to 0.35 takes about 0.175 s. The direction is chosen once, and a target equal to the
    /// current value falls into the second branch, which ends at once.
    /// </summary>
    public System.Collections.IEnumerator AdjustAlpha(float targetAlpha)
    {
        adjustingAlpha = true;
        adjustAlphaIndex++;
        int callIndex = adjustAlphaIndex;
        float alpha = currentAlpha;
        if (currentAlpha < targetAlpha)
        {
            while (alpha < targetAlpha && callIndex == adjustAlphaIndex)
            {
                alpha += alphaFadeRate * gameControllerScript.realTimeDelta;
                currentAlpha = Mathf.Clamp(alpha, 0f, targetAlpha);
                yield return null;
            }
        }
        else
        {
            while (alpha > targetAlpha && callIndex == adjustAlphaIndex)
            {
                alpha -= alphaFadeRate * gameControllerScript.realTimeDelta;
                currentAlpha = Mathf.Clamp(alpha, targetAlpha, 1f);
                yield return null;
            }
        }

        // Only the newest fade clears the flag, so a superseded fade cannot report completion
        // early.
        if (callIndex == adjustAlphaIndex)
        {
            adjustingAlpha = false;
        }
    }

    public void LateUpdate()
    {
        // Both ends pulse between min and max tint using the scene's shared lerp parameter. Only
        // the visible renderer is recoloured, and a newly enabled one is coloured on the next
        // LateUpdate.
        Color startColor = Color.Lerp(minTintStart, maxTintStart, sceneControllerScript.colorLerpParameter);
        Color endColor = Color.Lerp(minTintEnd, maxTintEnd, sceneControllerScript.colorLerpParameter);
        startColor.a = currentAlpha;
        endColor.a = currentAlpha;
        lineRenderers[frame].SetColors(startColor, endColor);
        sparkLight.intensity = intensityFactor;
    }

    public System.Collections.IEnumerator FireWhenReady(int callIndex)
    {
        // Each pass is one volley. The audio is restarted in loop mode if it has stopped.
        while (callIndex == fireWhenReadyIndex)
        {
            if (!towerAudio.isPlaying)
            {
                towerAudio.loop = true;
                towerAudio.Play();
            }

            float depthSum = 0f;
            int hitCount = 0;
            Pathwalk[] targets = targetsInRange;
            foreach (Pathwalk target in targets)
            {
                if ((bool)target && target.objectAlive)
                {
                    Vector3 worldPoint = target.thisTransform.position;
                    Vector3 localPoint = thisTransform.InverseTransformPoint(worldPoint);
                    // The damage matrix is flat: row = numTowers * damageNumber, and the tier is
                    // the column. For example, numTowers 10, damageNumber 2 and tier 4 give index
                    // 24. Damage is the midpoint of the two tiers, so 10 and 20 give 15.
                    int row = sceneControllerScript.numTowers * target.damageNumber;
                    float startDamage = Damage.damageMatrix[row + attackNumStart];
                    float endDamage = Damage.damageMatrix[row + attackNumEnd];
                    float damage = Mathf.Lerp(startDamage, endDamage, 0.5f);
                    target.ApplyDamage((int)damage, damage, thisTransform.position, 0f, explosionDepth);
                    // Sums the target's depth along the bolt in tower space, so sparks land at the
                    // mean depth. For example, hits at z 0.2 and 0.4 put sparks at 0.3.
                    depthSum += localPoint.z;
                    hitCount++;
                }
            }

            // With no living hits, the sparks stay where they were and the division by zero is
            // avoided.
            if (hitCount != 0)
            {
                depthSum /= hitCount;
                Vector3 sparksPosition = sparksTransform.localPosition;
                sparksPosition.z = depthSum;
                sparksTransform.localPosition = sparksPosition;
            }

            // The wait is the midpoint of the two tiers' intervals, counted in Time.deltaTime
            // across fixed updates. A stop during the wait takes effect when the loop condition is
            // rechecked afterwards.
            float interval = Mathf.Lerp(Damage.attackInterval[attackNumStart], Damage.attackInterval[attackNumEnd], 0.5f);
            float elapsed = 0f;
            while (elapsed < interval)
            {
                elapsed += Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }
        }
    }

    public System.Collections.IEnumerator FlickerLight(int callIndex)
    {
        while (callIndex == fireWhenReadyIndex)
        {
            // Random light level in [0, maxIntensity], held for a pause that RenteRa.RandomPause
            // derives from flickerInterval.
            intensityFactor = UnityEngine.Random.Range(0f, maxIntensity);
            yield return new WaitForSeconds(RenteRa.RandomPause(flickerInterval));
        }
    }

    public void StopAction(float alpha)
    {
        // Incrementing the generation ends both attack loops. Turning looping off lets the current
        // sound finish and then stop.
        fireWhenReadyIndex++;
        intensityFactor = 0.5f * maxIntensity;
        sparksEmitter.emit = false;
        attacking = false;
        towerAudio.loop = false;
        StartCoroutine_Auto(AdjustAlpha(alpha));
    }

    public override void UpdateTargets()
    {
        if (elecActive)
        {
            // While active and attacking, this only refreshes the list the running volley loop
            // reads. A new attack starts only when there are targets and none is running.
            targetsInRange = enemyListScript.GenerateAliveList(enemyList);
            if (targetsInRange.Length == 0)
            {
                StopAction(idleAlpha);
            }
            else if (!attacking)
            {
                attacking = true;
                // Incremented before starting, so both new loops share the new value and any older
                // loops exit.
                fireWhenReadyIndex++;
                StartCoroutine_Auto(FireWhenReady(fireWhenReadyIndex));
                StartCoroutine_Auto(FlickerLight(fireWhenReadyIndex));
                sparksEmitter.emit = true;
                StartCoroutine_Auto(AdjustAlpha(attackAlpha));
            }
        }
    }

    public System.Collections.IEnumerator RemoveTower(elecTowerScript soldTower)
    {
        // Every other linked tower drops its reference to this effect. Activate(false) then clears
        // elecActive so UpdateTargets cannot restart the attack during the fade.
        foreach (object item in elecTowerList)
        {
            elecTowerScript tower = (elecTowerScript)item;
            if (tower != soldTower)
            {
                tower.RemoveElectricity(this);
            }
        }

        Activate(false);
        // Waits for the fade to zero before destroying the object, so the bolt does not vanish
        // abruptly.
        while (adjustingAlpha)
        {
            yield return null;
        }

        Destroy(gameObject);
    }
}
