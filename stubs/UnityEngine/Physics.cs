// Plain stand-in for Unity's physics: colliders (box, sphere, capsule; others by their bounds), ray,
// line, sphere and capsule queries with layer masks, trigger messages each fixed step, and rigidbodies
// moved by their velocity. No solver: bodies do not collide with each other.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
	}

	public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Maximum = 3 }
	public class PhysicMaterial : Object
	{
		public float dynamicFriction = 0.6f, staticFriction = 0.6f, bouncyness;
		public PhysicMaterialCombine frictionCombine, bounceCombine;
		public PhysicMaterial() {}
	}

	public class Collider : Component
	{
		bool on = true;
		public bool isTrigger;
		public PhysicMaterial material;
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; }
				return null;
			}
		}
		internal bool Live { get { return on && !destroyed && go != null && go.active && !go.isPrefab; } }
		/// <summary>
		/// Colliders other than box, sphere and capsule get zero-size bounds at the transform
		/// position, so every query treats them as a point, unlike Unity, where a MeshCollider or
		/// other shape uses its real extent.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		/// <summary>The point of the collider nearest to p (p itself when inside).</summary>
		internal virtual Vector3 ClosestPoint(Vector3 p) { return ClosestPointOnBounds(p); }
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			return Vector3.Max(b.min, Vector3.Min(b.max, position));
		}
		/// <summary>Distance along the ray to the surface, or -1.</summary>
		internal virtual float Intersect(Vector3 origin, Vector3 dir, out Vector3 normal)
		{
			Bounds b = bounds;
			return IntersectBox(new Bounds(Vector3.zero, b.size), b.center, Quaternion.identity, Vector3.one, origin, dir, out normal);
		}

		/// <summary>Ray against a box given in a local frame (center, rotation, scale), slab method.</summary>
		internal static float IntersectBox(Bounds local, Vector3 position, Quaternion rotation, Vector3 scale, Vector3 origin, Vector3 dir, out Vector3 normal)
		{
			normal = Vector3.zero;
			Quaternion inv = Quaternion.Inverse(rotation);
			Vector3 o = inv * (origin - position), d = inv * dir;
			o = new Vector3(o.x / scale.x, o.y / scale.y, o.z / scale.z);
			d = new Vector3(d.x / scale.x, d.y / scale.y, d.z / scale.z);
			float tMin = 0, tMax = float.MaxValue;
			int axis = -1;
			float sign = 0;
			for (int i = 0; i < 3; i++)
			{
				float lo = local.min[i], hi = local.max[i];
				if (Mathf.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < lo || o[i] > hi) return -1;
					continue;
				}
				float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
				float s = -1;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1; }
				if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
				if (t2 < tMax) tMax = t2;
				if (tMin > tMax) return -1;
			}
			// A ray that starts inside the collider does not hit it, as in Unity.
			if (axis < 0) return -1;
			Vector3 ln = Vector3.zero;
			ln[axis] = sign;
			normal = (rotation * new Vector3(ln.x / scale.x, ln.y / scale.y, ln.z / scale.z)).normalized;
			return tMin;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		public override Bounds bounds
		{
			get
			{
				Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return b;
			}
		}
		internal override Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p) - center, h = size * 0.5f;
			l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
			return transform.TransformPoint(l + center);
		}
		internal override float Intersect(Vector3 origin, Vector3 dir, out Vector3 normal)
		{
			return IntersectBox(new Bounds(center, size), transform.position, transform.rotation, transform.lossyScale, origin, dir, out normal);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }
		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		public override Bounds bounds { get { return new Bounds(WorldCenter, Vector3.one * 2 * WorldRadius); } }
		internal override Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 d = p - WorldCenter;
			return d.magnitude <= WorldRadius ? p : WorldCenter + d.normalized * WorldRadius;
		}
		internal override float Intersect(Vector3 origin, Vector3 dir, out Vector3 normal)
		{
			float d = Physics.RaySphere(origin, dir, WorldCenter, WorldRadius);
			normal = d < 0 ? Vector3.zero : (origin + dir * d - WorldCenter).normalized;
			return d;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2;
		public int direction = 1;
		internal float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float a = direction == 0 ? Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)) : direction == 1 ? Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)) : Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
				return radius * a;
			}
		}
		/// <summary>The ends of the capsule's inner segment, in world space.</summary>
		internal void Segment(out Vector3 a, out Vector3 b)
		{
			Vector3 axis = Vector3.zero;
			axis[direction] = 1;
			float scaleAlong = Mathf.Abs(transform.lossyScale[direction]);
			float half = Mathf.Max(0, height * 0.5f * scaleAlong - WorldRadius) / Mathf.Max(scaleAlong, 1e-6f);
			a = transform.TransformPoint(center + axis * half);
			b = transform.TransformPoint(center - axis * half);
		}
		public override Bounds bounds
		{
			get
			{
				Vector3 a, b;
				Segment(out a, out b);
				Bounds bb = new Bounds(a, Vector3.one * 2 * WorldRadius);
				bb.Encapsulate(new Bounds(b, Vector3.one * 2 * WorldRadius));
				return bb;
			}
		}
		internal override Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 a, b;
			Segment(out a, out b);
			Vector3 c = Physics.ClosestOnSegment(a, b, p), d = p - c;
			return d.magnitude <= WorldRadius ? p : c + d.normalized * WorldRadius;
		}
		internal override float Intersect(Vector3 origin, Vector3 dir, out Vector3 normal)
		{
			Vector3 a, b;
			Segment(out a, out b);
			return Physics.RayCapsule(origin, dir, a, b, WorldRadius, out normal);
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool useGravity = true;
		public float mass = 1;
		public float drag;
		public bool freezeRotation;
		public ConstantForce constantForce { get { return GetComponent<ConstantForce>(); } }

		Vector3 Change(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Impulse: return force / mass;
				case ForceMode.VelocityChange: return force;
				case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
				default: return force * Time.fixedDeltaTime / mass;
			}
		}
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode) { if (!isKinematic) velocity += Change(force, mode); }
		public void AddRelativeForce(Vector3 force) { AddForce(transform.TransformDirection(force), ForceMode.Force); }
		public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
		public void AddTorque(Vector3 torque, ForceMode mode) { if (!isKinematic) angularVelocity += Change(torque, mode); }
		public void AddRelativeTorque(Vector3 torque) { AddTorque(transform.TransformDirection(torque), ForceMode.Force); }
		public void AddRelativeTorque(Vector3 torque, ForceMode mode) { AddTorque(transform.TransformDirection(torque), mode); }
		/// <summary>A push away from the explosion, falling off linearly to nothing at its radius.</summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
		{
			Vector3 d = transform.position - explosionPosition;
			float dist = d.magnitude;
			if (explosionRadius > 0 && dist > explosionRadius) return;
			float falloff = explosionRadius > 0 ? 1 - dist / explosionRadius : 1;
			Vector3 dir = (d + Vector3.up * upwardsModifier).normalized;
			AddForce(dir * explosionForce * falloff, mode);
		}

		internal void Step(float dt)
		{
			if (isKinematic) return;
			// The ConstantForce is applied even when that component is disabled, while Unity
			// applies no force from a disabled ConstantForce.
			ConstantForce cf = constantForce;
			if (cf != null)
			{
				AddForce(cf.force);
				AddRelativeForce(cf.relativeForce);
				AddTorque(cf.torque);
				AddRelativeTorque(cf.relativeTorque);
			}
			if (useGravity) velocity += Physics.gravity * dt;
			if (drag > 0) velocity *= Mathf.Max(0, 1 - drag * dt);
			transform.position += velocity * dt;
			if (!freezeRotation && angularVelocity.sqrMagnitude > 0)
				transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * Mathf.Rad2Deg * dt, angularVelocity) * transform.rotation;
		}
	}

	public class ConstantForce : Behaviour
	{
		public Vector3 force, relativeForce, torque, relativeTorque;
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		static IEnumerable<Collider> Colliders(int mask)
		{
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>())
				if (c.Live && (mask & (1 << c.gameObject.layer)) != 0) yield return c;
		}

		internal static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
		{
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
			if (cc <= 0 || b > 0) return -1;
			float disc = b * b - cc;
			if (disc < 0) return -1;
			return -b - Mathf.Sqrt(disc);
		}
		internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len = ab.sqrMagnitude;
			if (len < 1e-12f) return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
		}
		internal static float RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out Vector3 normal)
		{
			// Marches along the ray to the first point within r of the segment, then refines.
			normal = Vector3.zero;
			if ((ClosestOnSegment(a, b, o) - o).magnitude <= r) return -1;
			float best = -1;
			float ta = RaySphere(o, d, a, r), tb = RaySphere(o, d, b, r);
			if (ta >= 0) best = ta;
			if (tb >= 0 && (best < 0 || tb < best)) best = tb;
			Vector3 axis = b - a;
			float len = axis.magnitude;
			if (len > 1e-6f)
			{
				Vector3 u = axis / len;
				Vector3 oa = o - a;
				Vector3 dp = d - u * Vector3.Dot(d, u), op = oa - u * Vector3.Dot(oa, u);
				float A = Vector3.Dot(dp, dp), B = 2 * Vector3.Dot(dp, op), C = Vector3.Dot(op, op) - r * r;
				if (A > 1e-12f)
				{
					float disc = B * B - 4 * A * C;
					if (disc >= 0)
					{
						float t = (-B - Mathf.Sqrt(disc)) / (2 * A);
						float along = Vector3.Dot(oa + d * t, u);
						if (t >= 0 && along >= 0 && along <= len && (best < 0 || t < best)) best = t;
					}
				}
			}
			if (best >= 0)
			{
				Vector3 p = o + d * best;
				normal = (p - ClosestOnSegment(a, b, p)).normalized;
			}
			return best;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(origin, direction, distance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask); }
		public static bool Raycast(Ray ray, float distance, int layerMask) { RaycastHit h; return Raycast(ray.origin, ray.direction, out h, distance, layerMask); }

		/// <summary>Every collider the ray hits within distance, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude == 0) return hits.ToArray();
			Vector3 d = direction.normalized;
			foreach (Collider c in Colliders(layerMask))
			{
				Vector3 n;
				float t = c.Intersect(origin, d, out n);
				if (t >= 0 && t <= distance) hits.Add(new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c });
			}
			// Hits are sorted nearest first here, while Unity's RaycastAll gives its hits in no
			// set order.
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static bool Linecast(Vector3 start, Vector3 end) { RaycastHit h; return Linecast(start, end, out h, DefaultRaycastLayers); }
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			return Colliders(layerMask).Where(c => (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
		}
		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask)
		{
			foreach (Collider c in Colliders(layerMask))
				if (SegmentDistance(c, start, end) <= radius) return true;
			return false;
		}
		/// <summary>Distance from a segment to a collider, by sampling the segment.</summary>
		static float SegmentDistance(Collider c, Vector3 a, Vector3 b)
		{
			float best = float.MaxValue;
			// The segment is sampled at points no more than 0.1 apart, so this distance is
			// approximate, where Unity tests the exact capsule shape against each collider.
			int n = Mathf.Max(2, Mathf.CeilToInt((b - a).magnitude / 0.1f));
			for (int i = 0; i <= n; i++)
			{
				Vector3 p = Vector3.Lerp(a, b, (float)i / n);
				best = Mathf.Min(best, (c.ClosestPoint(p) - p).magnitude);
			}
			return best;
		}

		// ---- triggers ----
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		internal static void Clear() { touching.Clear(); }

		static bool Overlap(Collider a, Collider b)
		{
			if (b is SphereCollider || b is CapsuleCollider) { Collider t = a; a = b; b = t; }
			if (a is SphereCollider)
			{
				SphereCollider s = (SphereCollider)a;
				Vector3 c = s.WorldCenter;
				return (b.ClosestPoint(c) - c).magnitude <= s.WorldRadius;
			}
			if (a is CapsuleCollider)
			{
				CapsuleCollider cap = (CapsuleCollider)a;
				Vector3 p, q;
				cap.Segment(out p, out q);
				return SegmentDistance(b, p, q) <= cap.WorldRadius;
			}
			// A pair with no sphere or capsule, such as two boxes, counts as overlapping when
			// their world-aligned bounds meet, so rotated boxes can report triggers that Unity,
			// which tests the exact shapes, would not.
			return a.bounds.Intersects(b.bounds);
		}

		/// <summary>One fixed step: bodies move by their velocity, then trigger messages.</summary>
		internal static void Step(float dt)
		{
			foreach (Rigidbody r in Object.FindObjectsOfType(typeof(Rigidbody)).Cast<Rigidbody>()) r.Step(dt);
			Collider[] all = Colliders(AllLayers).ToArray();
			// Each collider's body and bounds, taken once for all the pairs it is in.
			Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
			Bounds[] boxes = all.Select(c => c.bounds).ToArray();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Length; i++)
			{
				for (int j = i + 1; j < all.Length; j++)
				{
					Collider a = all[i], b = all[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					Rigidbody ra = bodies[i], rb = bodies[j];
					if (ra == null && rb == null) continue;
					if (ra != null && ra == rb) continue;
					if (!boxes[i].Intersects(boxes[j]) || !Overlap(a, b)) continue;
					now.Add(a.id < b.id ? (a, b) : (b, a));
				}
			}
			foreach ((Collider a, Collider b) in now)
			{
				string msg = touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
				Tell(a, b, msg);
			}
			foreach ((Collider a, Collider b) in touching)
				if (!now.Contains((a, b)) && a && b) Tell(a, b, "OnTriggerExit");
			touching.Clear();
			touching.UnionWith(now);
		}
		static void Tell(Collider a, Collider b, string msg)
		{
			if (a && b && a.Live && b.Live) Deliver(a, b, msg);
			if (a && b && a.Live && b.Live) Deliver(b, a, msg);
		}
		static void Deliver(Collider to, Collider other, string msg)
		{
			to.gameObject.SendMessage(msg, other, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = to.attachedRigidbody;
			if (r != null && r.gameObject != to.gameObject && r.gameObject.active) r.gameObject.SendMessage(msg, other, SendMessageOptions.DontRequireReceiver);
		}
	}
}
