/*
 * Animates a temporary effect object by giving it its own copy of the renderer's shared material,
 * then changing that copy's alpha, the object's scale and its position frame by frame before
 * destroying both. ActivateEffect is a grow-in then fade-out, and reports its progress through
 * mazeGraphicsScript.spawnLevel. LeakEffectIntro starts TrackTransform so the effect follows a
 * Pathwalk, fades in, and waits until the tracked object is no longer alive before fading out.
 * LeakEffectOutro drifts and shrinks along a world velocity. EffectSize derives a size from the
 * collider's dimensions times the object's local scale.
 */
using UnityEngine;
using System.Collections;

public class spawnEffectScript : MonoBehaviour
{
	public float effectTime = 0.4f;
	public float effectOutTime = 0.2f;
	public float stretch = 3.0f;
	public float maxOpacity = 0.7f;

	public Transform thisTransform;
	public Renderer thisRenderer;

	public IEnumerator ActivateEffect(float spawnTime, Vector3 effectSize, float moveSpeed)
	{
		float t = 0f;
		Material mat = (Material)Instantiate(thisRenderer.sharedMaterial);
		thisRenderer.material = mat;
		// This overwrites the field, so the shortened duration also applies to LeakEffectOutro's
		// distance on this instance.
		effectTime = Mathf.Min(effectTime, spawnTime);
		// The back-step cancels the forward travel below: the speed factor falls linearly from
		// stretch-1 to 1, averaging stretch/2. With stretch 3 it goes from 2 to 1, and the object
		// ends where it began, moving at moveSpeed.
		thisTransform.Translate(0.5f * -stretch * moveSpeed * effectTime * Vector3.forward);
		while (t < effectTime)
		{
			t += Time.deltaTime;
			float lerp = Mathf.InverseLerp(0f, effectTime, t);
			thisTransform.Translate(moveSpeed * ((2f - stretch) * lerp + stretch - 1f) * Time.deltaTime * Vector3.forward);
			thisTransform.localScale = RenteRa.EaseIn(lerp) * effectSize;
			Color matItColor = mat.color;
			matItColor.a = RenteRa.EaseIn(lerp) * maxOpacity;
			mat.color = matItColor;
			mazeGraphicsScript.spawnLevel = lerp;
			yield return null;
		}
		// The fade-out reuses effectTime. t may overshoot slightly, but InverseLerp clamps it to
		// 0..1.
		while (t > 0f)
		{
			t -= Time.deltaTime;
			float lerp = Mathf.InverseLerp(0f, effectTime, t);
			Color matItColor = mat.color;
			matItColor.a = RenteRa.EaseOut(lerp) * maxOpacity;
			mat.color = matItColor;
			mazeGraphicsScript.spawnLevel = lerp;
			yield return null;
		}
		Destroy(mat);
		Destroy(gameObject);
	}

	public IEnumerator TrackTransform(Pathwalk toTrack)
	{
		while (thisTransform && toTrack.objectAlive)
		{
			thisTransform.position = toTrack.thisTransform.position;
			thisTransform.rotation = toTrack.thisTransform.rotation;
			yield return null;
		}
	}

	public IEnumerator LeakEffectIntro(Pathwalk toTrack, float remainingTime)
	{
		// The tracking loop ends on its own once the tracked object dies or this transform is
		// destroyed.
		StartCoroutine(TrackTransform(toTrack));
		thisTransform.localScale = toTrack.effectSize;
		Material mat = (Material)Instantiate(thisRenderer.sharedMaterial);
		thisRenderer.sharedMaterial = mat;
		float t = 0f;
		if (remainingTime > 0f)
		{
			float lerp = 0f;
			float newAlpha = 0;
			Color matItColor;
			while (t < remainingTime && toTrack.objectAlive)
			{
				t += Time.deltaTime;
				lerp = Mathf.InverseLerp(0f, remainingTime, t);
				newAlpha = RenteRa.EaseIn(lerp) * maxOpacity;

				matItColor = mat.color;
				matItColor.a = newAlpha;
				mat.color = matItColor;
				yield return null;
			}
			// Rescales intro progress to the outro length. With remainingTime 0.4, an interruption
			// at t=0.2 and effectOutTime 0.2, t becomes 0.1, so the fade-out starts from half.
			t *= effectOutTime / remainingTime;
		}
		else
		{
			t = effectOutTime;
			float newAlpha = maxOpacity;

			Color matItColor = mat.color;
			matItColor.a = newAlpha;
			mat.color = matItColor;
		}
		while (toTrack.objectAlive) yield return null;
		float endT = Mathf.Clamp(t, 0f, effectOutTime);
		while (endT > 0f)
		{
			endT -= Time.deltaTime;
			float endLerp = Mathf.InverseLerp(0f, effectOutTime, endT);
			float newAlpha = 0;
			Color matItColor;
			newAlpha = RenteRa.EaseIn(endLerp) * maxOpacity;

			matItColor = mat.color;
			matItColor.a = newAlpha;
			mat.color = matItColor;
			yield return null;
		}
		Destroy(mat);
		Destroy(gameObject);
	}

	public IEnumerator LeakEffectOutro(Vector3 worldVel, Vector3 effectSize)
	{
		Vector3 startPos = thisTransform.position;
		// The distance uses effectTime, not effectOutTime.
		Vector3 endPos = startPos + 0.5f * stretch * effectTime * worldVel;
		float t = 0f;
		while (t < effectOutTime)
		{
			t += Time.deltaTime;
			float lerp = Mathf.InverseLerp(0f, effectOutTime, t);
			thisTransform.position = Vector3.Lerp(startPos, endPos, lerp);
			thisTransform.localScale = (1f - RenteRa.EaseOut(lerp)) * effectSize;
			yield return null;
		}
	}

	public static Vector3 EffectSize(GameObject @object)
	{
		return Vector3.Scale(EffectiveBounds(@object.collider), @object.transform.localScale);
	}

	static Vector3 EffectiveBounds(Collider col)
	{
		if (col is SphereCollider) return EffectiveBounds((SphereCollider)col);
		if (col is CapsuleCollider) return EffectiveBounds((CapsuleCollider)col);
		// Colliders that are neither spheres nor capsules are cast to BoxCollider.
		return EffectiveBounds((BoxCollider)col);
	}

	public static Vector3 EffectiveBounds(SphereCollider col)
	{
		// Sphere diameter on every axis.
		return 2f * col.radius * Vector3.one;
	}

	public static Vector3 EffectiveBounds(CapsuleCollider col)
	{
		return new Vector3(2f * col.radius, col.height, 2f * col.radius);
	}

	public static Vector3 EffectiveBounds(BoxCollider col)
	{
		return 1.207107f * col.size;
	}
}
