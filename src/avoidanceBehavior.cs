/*
 * Steers a walker away from path walls and other enemies through trigger contacts, and passes
 * end-marker entry and exit to the Pathwalk in p. Awake shifts the collider by
 * Pathwalk.colliderOffset and caches its radius. Each OnTriggerStay then adds a weighted push
 * direction to p.currentDir and its weight to p.weightSum, and also records wall contacts in p's
 * wall lists. FixedUpdate empties the per-step list that makes each enemy collider count once.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class avoidanceBehavior : MonoBehaviour
{
	public static float maxWallWeight = 0.3f;

	public static float maxEnemyWeight = 3f;

	public bool avoidOthers = true;

	[HideInInspector]
	public Pathwalk p;

	private UnityScript.Lang.Array collidersThisFrame;

	private float thisRadius;

	public virtual void Awake()
	{
		collidersThisFrame = new UnityScript.Lang.Array();
		Collider collider = GetComponent<Collider>();
		// Moves the collider center by the shared offset, so later distances are measured from
		// position plus colliderOffset.
		RuntimeServices.SetProperty(collider, "center", RuntimeServices.InvokeBinaryOperator("op_Addition", RuntimeServices.GetProperty(collider, "center"), Pathwalk.colliderOffset));
		// The overload is picked at run time by the collider's actual type.
		thisRadius = RuntimeServices.UnboxSingle(UnityScript.Lang.UnityRuntimeServices.Invoke(typeof(avoidanceBehavior), "EffectiveRadius", new object[1] { collider }, typeof(MonoBehaviour)));
	}

	public static float EffectiveRadius(SphereCollider col)
	{
		return col.radius;
	}

	public static float EffectiveRadius(CapsuleCollider col)
	{
		return col.radius;
	}

	public static float EffectiveRadius(BoxCollider col)
	{
		return 0.5f * Mathf.Min(col.size.x, col.size.z);
	}

	public virtual void FixedUpdate()
	{
		collidersThisFrame.Clear();
	}

	public virtual void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("endMarker"))
		{
			p.StartCoroutine_Auto(p.EndMarkerEntered(other.transform));
		}
	}

	public virtual void OnTriggerExit(Collider other)
	{
		if (other.CompareTag("endMarker"))
		{
			p.EndMarkerExited(other.transform);
		}
	}

	public virtual void OnTriggerStay(Collider other)
	{
		Vector3 offset;
		float weight;
		if (other.CompareTag("pathWall"))
		{
			p.wallList.Add(other);
			// Vector from the wall's nearest bounds point to the collider center; the wall lists
			// store its negation, pointing toward the wall.
			offset = p.thisTransform.position - other.ClosestPointOnBounds(p.thisTransform.position + Pathwalk.colliderOffset) + Pathwalk.colliderOffset;
			offset.y = 0f;
			p.wallPointList.Add(-offset);
			Vector3 awayDir = offset.normalized;
			p.wallUnitList.Add(-awayDir);
			if (awayDir != Vector3.zero)
			{
				// Falls linearly in squared distance: with thisRadius 0.5 and offset length 0.25,
				// weight is 0.3 * (1 - 0.25) = 0.225; at or beyond the radius it is 0.
				weight = maxWallWeight * Mathf.Clamp01(1f - offset.sqrMagnitude / (thisRadius * thisRadius));
				p.currentDir += weight * awayDir;
				p.weightSum += weight;
			}
		}
		else
		{
			if (!other.CompareTag("enemy") || !avoidOthers)
			{
				return;
			}
			bool alreadyCounted = false;
			foreach (Collider collider in collidersThisFrame)
			{
				if (other == collider)
				{
					alreadyCounted = true;
				}
			}
			if (alreadyCounted)
			{
				return;
			}
			collidersThisFrame.Add(other);
			offset = p.thisTransform.position - other.transform.position;
			offset.y = 0f;
			float distance = offset.magnitude;
			if (!Mathf.Approximately(distance, 0f))
			{
				float gap = distance - RuntimeServices.UnboxSingle(RuntimeServices.Invoke(typeof(avoidanceBehavior), "EffectiveRadius", new object[1] { other }));
				// Uses the gap to the other collider's edge: other radius 0.5, thisRadius 0.5 and
				// distance 0.75 give gap 0.25 and weight 3 * 0.75 = 2.25.
				weight = maxEnemyWeight * Mathf.Clamp01(1f - gap * gap / (thisRadius * thisRadius));
				p.currentDir += weight * offset / distance;
				p.weightSum += weight;
			}
		}
	}
}
