/*
 * A critical-hit effect that follows one walker, applies a single delayed hit, then lets its
 * particles die out and destroys itself. Initialize must run first, because it sets the tracked
 * walker that both coroutines read.
 */
using System;
using UnityEngine;

[Serializable]
public class fireCriticalScript : MonoBehaviour
{
    public float initDelay;

    public float endDelay;

    public ParticleEmitter emitter;

    private Pathwalk walk;

    public fireCriticalScript()
    {
        initDelay = 0.5f;
        endDelay = 1f;
    }

    public void Initialize(Pathwalk toTrack, int damage)
    {
        walk = toTrack;
        StartCoroutine_Auto(ApplyDamage(damage));
        StartCoroutine_Auto(TrackTransform());
    }

    public System.Collections.IEnumerator TrackTransform()
    {
        Transform thisTransform = transform;
        // Following stops once the walker dies, leaving the effect where the walker was last seen.
        while ((bool)thisTransform && walk.objectAlive)
        {
            thisTransform.position = walk.thisTransform.position;
            thisTransform.rotation = walk.thisTransform.rotation;
            yield return null;
        }
    }

    public System.Collections.IEnumerator ApplyDamage(int walkDamage)
    {
        float elapsed = 0f;
        // The delay is counted in fixed-update steps and cut short if the walker dies.
        while (elapsed < initDelay && walk.objectAlive)
        {
            elapsed += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }

        // A walker that died during the delay receives no damage.
        if (walk.objectAlive)
        {
            walk.ApplyDamage(walkDamage, 0f, walk.thisTransform.position, 0f, 0f);
        }

        elapsed = 0f;
        while (elapsed < endDelay && walk.objectAlive)
        {
            elapsed += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }

        // Emission stops first, and the object is destroyed only after every live particle has
        // expired, so the effect is not cut off.
        emitter.emit = false;
        while (emitter.particleCount > 0)
        {
            yield return null;
        }

        Destroy(gameObject);
    }
}
