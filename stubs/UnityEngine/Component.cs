// Plain stand-in for Unity's Component, Behaviour and MonoBehaviour: lifecycle messages called by
// reflection in Unity's order, coroutines, Invoke and messages. The player loop is in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		internal void AttachTo(GameObject owner)
		{
			go = owner;
			owner.components.Add(this);
		}
		/// <summary>Called once the component is on its object with its fields set (AddComponent, Instantiate).</summary>
		internal virtual void OnCreated() {}

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public override string name { get { return go == null ? base.name : go.name; } set { if (go != null) go.name = value; else base.name = value; } }
		/// <summary>
		/// A tag is matched as a plain string here, so a tag that is not defined just gives false.
		/// Unity reports such a tag as not defined.
		/// </summary>
		public bool CompareTag(string tag) { return go.tag == tag; }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public Component GetComponentInChildren(Type type) { return go.GetComponentInChildren(type); }
		public Component[] GetComponentsInChildren(Type type) { return go.GetComponentsInChildren(type); }

		public Renderer renderer { get { return go.renderer; } }
		public Collider collider { get { return go.collider; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public Light light { get { return go.light; } }
		public Camera camera { get { return go.camera; } }
		public AudioSource audio { get { return go.audio; } }
		public GUIText guiText { get { return go.guiText; } }
		public GUITexture guiTexture { get { return go.guiTexture; } }

		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }

		internal override void DestroyNow()
		{
			if (destroyed) return;
			// Destroying a Transform here destroys its whole object, unless that object is already
			// destroyed or dying. Unity refuses to destroy a Transform component and logs an error
			// that points to destroying the game object instead.
			if (this is Transform && go != null && !go.destroyed && !go.dying) { go.DestroyNow(); return; }
			if (this is Behaviour) ((Behaviour)this).Deactivating();
			if (this is MonoBehaviour) ((MonoBehaviour)this).Call("OnDestroy", null);
			if (go != null) go.components.Remove(this);
			base.DestroyNow();
		}

		static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
		/// <summary>A component class by its name, searched in the loaded assemblies.</summary>
		internal static Type TypeByName(string name)
		{
			Type found;
			if (typesByName.TryGetValue(name, out found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t;
				try { t = a.GetTypes().FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x)); }
				catch (ReflectionTypeLoadException) { continue; }
				if (t != null) { found = t; break; }
			}
			typesByName[name] = found;
			return found;
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledSelf = true;
		internal bool awoken, started, onEnabled;

		public bool enabled
		{
			get { return enabledSelf; }
			set
			{
				if (enabledSelf == value) return;
				if (!value) Deactivating();
				enabledSelf = value;
				if (value) Activated();
			}
		}
		internal bool Running { get { return enabledSelf && !destroyed && go != null && go.active && !go.isPrefab && awoken; } }

		internal override void OnCreated()
		{
			if (Host.deferAwake || go.isPrefab) Host.pendingAwake.Add(this);
			else Awaken();
		}
		/// <summary>Awake and OnEnable, once the object is active in the scene.</summary>
		internal void Awaken()
		{
			if (awoken || destroyed || go.isPrefab) return;
			if (!go.active) { if (!Host.pendingAwake.Contains(this)) Host.pendingAwake.Add(this); return; }
			awoken = true;
			Message("Awake");
			if (!destroyed && enabledSelf && go.active) { onEnabled = true; Message("OnEnable"); }
		}
		internal void Activated()
		{
			if (!awoken) { Awaken(); return; }
			if (!onEnabled && enabledSelf && go.active) { onEnabled = true; Message("OnEnable"); }
		}
		internal void Deactivating()
		{
			if (onEnabled) { onEnabled = false; Message("OnDisable"); }
		}
		internal virtual void Message(string name) {}
	}

	public class MonoBehaviour : Behaviour
	{
		internal override void Message(string name) { Call(name, null); }

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo FindMethod(Type type, string name)
		{
			MethodInfo m;
			if (methods.TryGetValue((type, name), out m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
					.OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			methods[(type, name)] = m;
			return m;
		}
		internal bool HasMethod(string name) { return FindMethod(GetType(), name) != null; }

		/// <summary>Calls a message by reflection; an IEnumerator result runs as a coroutine, an exception is printed.</summary>
		internal bool Call(string name, object arg)
		{
			MethodInfo m = FindMethod(GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { ConvertArg(arg, ps[0].ParameterType) };
			try
			{
				object result = m.Invoke(this, args);
				if (result is IEnumerator) StartCoroutine((IEnumerator)result);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}
		static object ConvertArg(object arg, Type to)
		{
			if (arg == null || to.IsInstanceOfType(arg)) return arg;
			if (arg is IConvertible && (to.IsPrimitive || to == typeof(string))) return Convert.ChangeType(arg, to);
			return arg;
		}

		// ---- coroutines ----
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine(this, routine);
			c.Step();
			return c;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = FindMethod(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			ParameterInfo[] ps = m.GetParameters();
			return StartCoroutine((IEnumerator)m.Invoke(this, ps.Length == 0 ? null : new object[] { ConvertArg(value, ps[0].ParameterType) }));
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }

		// ---- Invoke ----
		internal class Invocation { public MonoBehaviour target; public string method; public float time; public float repeat; }
		internal static readonly List<Invocation> invocations = new List<Invocation>();
		public void Invoke(string methodName, float time) { invocations.Add(new Invocation { target = this, method = methodName, time = Time.time + time, repeat = -1 }); }
		public void CancelInvoke() { invocations.RemoveAll(i => i.target == (object)this); }
		internal static void RunInvocations()
		{
			foreach (Invocation i in invocations.ToArray())
			{
				if (i.time > Time.time || !invocations.Contains(i)) continue;
				if (i.target.destroyed) { invocations.Remove(i); continue; }
				if (i.repeat > 0) i.time += i.repeat; else invocations.Remove(i);
				if (i.target.go.active && i.target.enabledSelf) i.target.Call(i.method, null);
			}
		}
	}

	public class YieldInstruction {}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForFixedUpdate : YieldInstruction {}

	/// <summary>A running coroutine: stepped by the player loop until its IEnumerator ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();
		internal readonly MonoBehaviour owner;
		readonly IEnumerator routine;
		internal bool done;
		object waitFor;
		float resumeTime;
		internal int fixedStepsSeen;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			if (routine == null) done = true;
		}

		internal void Stop() { done = true; running.Remove(this); }

		/// <summary>Runs the routine to its next yield and records what it waits for.</summary>
		internal void Step()
		{
			if (done) return;
			running.Remove(this);
			startedFrame = Time.frameCount;
			// An owner that is destroyed or on an inactive object ends the routine silently here,
			// even on its first step from StartCoroutine. Unity refuses to start a coroutine on an
			// inactive object and logs an error.
			if (owner.destroyed || !owner.go.active) { done = true; return; }
			bool more;
			try { more = routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more || done) { done = true; return; }
			object y = routine.Current;
			waitFor = y;
			if (y is WaitForSeconds) resumeTime = Time.time + ((WaitForSeconds)y).seconds;
			else if (y is IEnumerator) waitFor = owner.StartCoroutine((IEnumerator)y);
			else if (y is WaitForFixedUpdate) fixedStepsSeen = Host.fixedSteps;
			else if (y is WWW) ((WWW)y).Wait(15000);
			running.Add(this);
		}

		bool Ready(bool fixedPhase)
		{
			object y = waitFor;
			if (y is WaitForFixedUpdate) return fixedPhase && Host.fixedSteps > fixedStepsSeen;
			if (fixedPhase) return false;
			if (y is WaitForSeconds) return Time.time >= resumeTime;
			if (y is Coroutine) return ((Coroutine)y).done;
			if (y is WWW) return ((WWW)y).isDone;
			return true;
		}

		/// <summary>Resumes every coroutine whose wait is over; the fixed phase resumes WaitForFixedUpdate only.</summary>
		internal static void Resume(bool fixedPhase, int frame)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done || c.startedFrame == frame || !c.Ready(fixedPhase)) continue;
				c.Step();
			}
		}
		internal int startedFrame = -1;

		internal static void StopAllOn(GameObject go)
		{
			foreach (Coroutine c in running.ToArray()) if (c.owner.go == go) c.Stop();
		}
	}
}
