// Plain stand-in for Unity's GameObject: name, tag, layer, active state, components and messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal bool keepOnLoad;
		internal bool isPrefab;
		internal bool activeSelf = true;
		internal bool dying;
		/// <summary>
		/// A plain field here, so any string is kept. Unity rejects a tag that is not defined in
		/// its tag manager.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Any int is kept here, where Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer;
		Transform trans;

		public GameObject() : this("New Game Object") {}
		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
			trans = new Transform();
			trans.AttachTo(this);
		}

		public Transform transform { get { return trans; } }

		/// <summary>Unity 3's own active flag: children keep theirs (SetActiveRecursively sets them all).</summary>
		public bool active
		{
			get { return activeSelf && !destroyed; }
			set
			{
				if (activeSelf == value) return;
				if (!value)
				{
					foreach (Component c in components.ToArray())
						if (c is Behaviour) ((Behaviour)c).Deactivating();
					activeSelf = false;
					Coroutine.StopAllOn(this);
				}
				else
				{
					activeSelf = true;
					foreach (Component c in components.ToArray())
						if (c is Behaviour) ((Behaviour)c).Activated();
				}
			}
		}
		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform.children.ToArray()) child.gameObject.SetActiveRecursively(state);
		}

		// ---- components ----
		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType);
			c.AttachTo(this);
			c.OnCreated();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className) { return AddComponent(Component.TypeByName(className)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { Type t = Component.TypeByName(type); return t == null ? null : GetComponent(t); }
		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public Component GetComponentInChildren(Type type)
		{
			if (active) { Component c = GetComponent(type); if (c != null) return c; }
			foreach (Transform child in transform.children)
			{
				Component c = child.gameObject.GetComponentInChildren(type);
				if (c != null) return c;
			}
			return null;
		}
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}
		internal void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (includeInactive || active) list.AddRange(GetComponents(type));
			foreach (Transform child in transform.children) child.gameObject.CollectInChildren(type, includeInactive, list);
		}
		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren(typeof(T)).Cast<T>().ToArray(); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

		// ---- messages ----
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) received |= ((MonoBehaviour)c).Call(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- finding ----
		internal bool InScene { get { return !destroyed && !isPrefab; } }
		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject go in all.ToArray())
			{
				if (!go.InScene || !go.active || go.name != path[path.Length - 1]) continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = path.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.name == path[i];
				}
				if (match) return go;
			}
			return null;
		}

		internal override void DestroyNow()
		{
			if (destroyed || dying) return;
			dying = true;
			foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
			foreach (Component c in components.ToArray().Reverse()) c.DestroyNow();
			if (transform.parent != null) transform.parent.children.Remove(transform);
			Coroutine.StopAllOn(this);
			all.Remove(this);
			base.DestroyNow();
		}
	}
}
