// Plain stand-in for Unity's Object: identity, destruction, Instantiate and the object registry.
// Not the engine: objects live in lists that the stand-in's player loop (Host.cs) walks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum Space { World = 0, Self = 1 }

	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute {}
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute {}
	[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute {}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent) {}
	}

	public class Object
	{
		static int nextId = 1;
		internal static readonly List<Object> live = new List<Object>();
		internal bool destroyed;
		internal int id;
		string objName = "";

		public Object()
		{
			id = nextId++;
			live.Add(this);
		}

		public virtual string name { get { return objName; } set { objName = value ?? ""; } }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
		public override int GetHashCode() { return id; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		/// <summary>A shallow copy registered as a new object; Instantiate uses it for assets.</summary>
		protected internal virtual Object CloneForInstantiate()
		{
			Object copy = (Object)MemberwiseClone();
			copy.id = nextId++;
			copy.destroyed = false;
			live.Add(copy);
			return copy;
		}

		// ---- destruction ----
		internal struct PendingDestroy { public Object obj; public float time; }
		internal static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			pendingDestroys.Add(new PendingDestroy { obj = obj, time = Time.time + t });
		}
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }

		internal virtual void DestroyNow()
		{
			destroyed = true;
			live.Remove(this);
		}

		internal static void ProcessDestroys(bool endOfFrame)
		{
			for (int i = 0; i < pendingDestroys.Count; i++)
			{
				PendingDestroy p = pendingDestroys[i];
				if (p.time <= Time.time || !endOfFrame)
				{
					pendingDestroys.RemoveAt(i--);
					if (!IsNull(p.obj)) p.obj.DestroyNow();
				}
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			// The root of the given object's hierarchy is marked even when a child is passed,
			// whereas Unity honours DontDestroyOnLoad only for root objects, or components on
			// them, and only warns otherwise.
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		// ---- finding ----
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			// Nothing in the loop makes or destroys an object, so live is read without a copy.
			List<Object> found = new List<Object>();
			foreach (Object o in live)
			{
				if (o.destroyed || !type.IsInstanceOfType(o)) continue;
				GameObject go = o as GameObject;
				if (go == null && o is Component) go = ((Component)o).gameObject;
				if (go != null && (go.isPrefab || !go.active)) continue;
				found.Add(o);
			}
			// As in Unity, the array is of the type asked for, so (Material[]) casts of it work.
			if (!typeof(Object).IsAssignableFrom(type)) return found.ToArray();
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(result);
			return result;
		}

		// ---- Instantiate ----
		public static Object Instantiate(Object original)
		{
			if (original is GameObject) return CloneHierarchy((GameObject)original, null);
			if (original is Component) return CloneHierarchy(((Component)original).gameObject, (Component)original);
			// A null original reaches this call and throws a NullReferenceException, where Unity
			// throws an ArgumentException.
			Object copy = original.CloneForInstantiate();
			copy.name = original.name + "(Clone)";
			return copy;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			Transform t = copy is GameObject ? ((GameObject)copy).transform : copy is Component ? ((Component)copy).transform : null;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		static Object CloneHierarchy(GameObject root, Component want)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<GameObject> originals = new List<GameObject>();
			Collect(root.transform, originals);
			// Objects and components first, so that references can be pointed at the copies.
			foreach (GameObject o in originals)
			{
				GameObject c = new GameObject(o.name);
				c.tag = o.tag;
				c.layer = o.layer;
				c.activeSelf = o.activeSelf;
				map[o] = c;
				map[o.transform] = c.transform;
				foreach (Component comp in o.components)
				{
					if (comp is Transform) continue;
					Component cc = (Component)Activator.CreateInstance(comp.GetType());
					cc.AttachTo(c);
					map[comp] = cc;
				}
			}
			foreach (GameObject o in originals)
			{
				GameObject c = (GameObject)map[o];
				Transform ot = o.transform, ct = c.transform;
				ct.localPosition = ot.localPosition;
				ct.localRotation = ot.localRotation;
				ct.localScale = ot.localScale;
				if (o != root) ct.SetParentLocal((Transform)map[ot.parent]);
				foreach (Component comp in o.components)
				{
					if (comp is Transform) continue;
					CopyFields(comp, (Component)map[comp], map);
				}
			}
			GameObject rootCopy = (GameObject)map[root];
			rootCopy.name = root.name + "(Clone)";
			foreach (GameObject o in originals)
			{
				GameObject c = (GameObject)map[o];
				foreach (Component comp in c.components.ToArray()) comp.OnCreated();
			}
			return want != null ? map[want] : rootCopy;
		}

		static void Collect(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (Transform child in t.children) Collect(child, list);
		}

		static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] FieldsToCopy(Type type)
		{
			FieldInfo[] result;
			if (copyFields.TryGetValue(type, out result)) return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				if (t == typeof(MonoBehaviour)) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Readonly fields are not excluded here, so a public or [SerializeField]
					// readonly field is copied into the clone, unlike Unity, which does not
					// serialize readonly fields and leaves them at their constructed value.
					if (f.IsNotSerialized) continue;
					// Engine components keep all their state; scripts keep what Unity serialized.
					if (engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serialized(f.FieldType))) list.Add(f);
				}
			}
			result = list.ToArray();
			copyFields[type] = result;
			return result;
		}

		/// <summary>The field types that Unity serialized, and so copied into a clone.</summary>
		static bool Serialized(Type t)
		{
			if (t.IsArray) return Serialized(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.Assembly == typeof(Object).Assembly) return t.IsValueType;
			string ns = t.Namespace ?? "";
			return t.IsDefined(typeof(SerializableAttribute), false) && !ns.StartsWith("System") && !ns.StartsWith("UnityScript") && !ns.StartsWith("Boo");
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in FieldsToCopy(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
			if (from is Behaviour) ((Behaviour)to).enabledSelf = ((Behaviour)from).enabledSelf;
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			// A null field of a serializable class type stays null in the clone, while Unity's
			// serialization gives such a field a new instance.
			if (v == null) return null;
			Object uo = v as Object;
			if (!ReferenceEquals(uo, null))
			{
				Object mapped;
				return map.TryGetValue(uo, out mapped) ? mapped : uo;
			}
			Array arr = v as Array;
			if (arr != null && arr.Rank == 1)
			{
				Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
				return copy;
			}
			Type type = v.GetType();
			if (v is IList && type.IsGenericType)
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			if (depth < 8 && type.IsClass && type != typeof(string) && type.IsSerializable && !(v is Delegate) && type.GetConstructor(Type.EmptyTypes) != null)
			{
				// Only the public fields of a nested serializable object are copied below, whereas
				// Unity also copies its private [SerializeField] fields.
				object copy = Activator.CreateInstance(type);
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
					f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
				return copy;
			}
			return v;
		}
	}
}
