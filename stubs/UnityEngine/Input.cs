// Plain stand-in for Unity's Input: keys, buttons, axes and the mouse read from a state that the
// host's part sets (Input.SetKey and friends); Down and Up hold for one frame. Also the mouse events
// (OnMouseEnter/Over/Exit/Down/Drag/Up) sent to the object under the mouse.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
		Mouse0 = 323, Mouse1, Mouse2
	}
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public static class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysBefore = new HashSet<KeyCode>();
		static readonly HashSet<string> buttons = new HashSet<string>(), buttonsBefore = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static string typed = "", typedThisFrame = "";
		static Vector3 mouse;

		static readonly Dictionary<string, KeyCode> names = BuildNames();
		static Dictionary<string, KeyCode> BuildNames()
		{
			Dictionary<string, KeyCode> n = new Dictionary<string, KeyCode>();
			foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) n[k.ToString().ToLowerInvariant()] = k;
			for (int i = 0; i < 10; i++) { n[i.ToString()] = KeyCode.Alpha0 + i; n["[" + i + "]"] = KeyCode.Keypad0 + i; }
			n["enter"] = KeyCode.KeypadEnter; n["up"] = KeyCode.UpArrow; n["down"] = KeyCode.DownArrow; n["left"] = KeyCode.LeftArrow; n["right"] = KeyCode.RightArrow;
			n["page up"] = KeyCode.PageUp; n["page down"] = KeyCode.PageDown;
			n["right shift"] = KeyCode.RightShift; n["left shift"] = KeyCode.LeftShift; n["right ctrl"] = KeyCode.RightControl; n["left ctrl"] = KeyCode.LeftControl;
			n["right alt"] = KeyCode.RightAlt; n["left alt"] = KeyCode.LeftAlt; n["right cmd"] = KeyCode.RightCommand; n["left cmd"] = KeyCode.LeftCommand;
			n["mouse 0"] = KeyCode.Mouse0; n["mouse 1"] = KeyCode.Mouse1; n["mouse 2"] = KeyCode.Mouse2;
			return n;
		}
		internal static KeyCode KeyByName(string name)
		{
			KeyCode k;
			if (names.TryGetValue(name.ToLowerInvariant(), out k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		// Unity's default input manager: the keys and mouse buttons of each virtual button.
		static readonly Dictionary<string, KeyCode[]> buttonKeys = new Dictionary<string, KeyCode[]>
		{
			{ "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
			{ "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
			{ "Fire3", new[] { KeyCode.LeftCommand, KeyCode.Mouse2 } },
			{ "Jump", new[] { KeyCode.Space } },
			{ "Horizontal", new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.A, KeyCode.D } },
			{ "Vertical", new[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.W, KeyCode.S } },
		};

		// ---- the host's part ----
		public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
		public static void SetKey(string name, bool down) { SetKey(KeyByName(name), down); }
		public static void SetButton(string name, bool down) { if (down) buttons.Add(name); else buttons.Remove(name); }
		public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
		public static void SetMousePosition(Vector3 position) { mouse = position; }
		public static void SetAxis(string name, float value) { axes[name] = value; }
		/// <summary>Characters typed before the next frame ('\b' is backspace, '\n' return).</summary>
		public static void Type(string chars) { typed += chars; }

		internal static void Reset()
		{
			keys.Clear(); keysBefore.Clear(); buttons.Clear(); buttonsBefore.Clear(); axes.Clear();
			typed = typedThisFrame = ""; mouse = Vector3.zero;
			hover = null; pressed = null;
		}
		static HashSet<KeyCode> keysNow = new HashSet<KeyCode>();
		static HashSet<string> buttonsNow = new HashSet<string>();
		internal static void BeginFrame()
		{
			keysNow = new HashSet<KeyCode>(keys);
			buttonsNow = new HashSet<string>(buttonKeys.Keys.Where(b => ButtonHeld(b, keysNow, buttons)));
			typedThisFrame = typed;
			typed = "";
		}
		internal static void EndFrame()
		{
			keysBefore.Clear(); keysBefore.UnionWith(keysNow);
			buttonsBefore.Clear(); buttonsBefore.UnionWith(buttonsNow);
		}
		static bool ButtonHeld(string name, HashSet<KeyCode> k, HashSet<string> b)
		{
			if (b.Contains(name)) return true;
			KeyCode[] list;
			return buttonKeys.TryGetValue(name, out list) && list.Any(k.Contains);
		}
		internal static IEnumerable<KeyCode> KeysDownThisFrame { get { return keysNow.Where(k => !keysBefore.Contains(k) && k < KeyCode.Mouse0); } }
		internal static IEnumerable<KeyCode> KeysUpThisFrame { get { return keysBefore.Where(k => !keysNow.Contains(k) && k < KeyCode.Mouse0); } }

		// ---- what the game reads ----
		public static bool GetKey(KeyCode key) { return keysNow.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysNow.Contains(key) && !keysBefore.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !keysNow.Contains(key) && keysBefore.Contains(key); }
		public static bool GetKey(string name) { return GetKey(KeyByName(name)); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyByName(name)); }
		public static bool GetButton(string name) { Check(name); return buttonsNow.Contains(name); }
		public static bool GetButtonDown(string name) { Check(name); return buttonsNow.Contains(name) && !buttonsBefore.Contains(name); }
		public static bool GetButtonUp(string name) { Check(name); return !buttonsNow.Contains(name) && buttonsBefore.Contains(name); }
		static void Check(string name) { if (!buttonKeys.ContainsKey(name)) throw new ArgumentException("Input Button " + name + " is not setup."); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		/// <summary>
		/// Without a value from SetAxis, Horizontal and Vertical jump straight to -1, 0 or 1 from
		/// the keys. Unity's GetAxis eases toward those values by the input manager's sensitivity
		/// and gravity. Mouse axes such as "Mouse X" are not modelled and give 0, while Unity gives
		/// the mouse movement. Here GetAxisRaw returns the same as GetAxis.
		/// </summary>
		public static float GetAxis(string name)
		{
			float v;
			if (axes.TryGetValue(name, out v)) return v;
			if (name == "Horizontal") return Dir(KeyCode.RightArrow, KeyCode.D) - Dir(KeyCode.LeftArrow, KeyCode.A);
			if (name == "Vertical") return Dir(KeyCode.UpArrow, KeyCode.W) - Dir(KeyCode.DownArrow, KeyCode.S);
			return 0;
		}
		static float Dir(KeyCode a, KeyCode b) { return keysNow.Contains(a) || keysNow.Contains(b) ? 1 : 0; }
		public static float GetAxisRaw(string name) { return GetAxis(name); }
		public static Vector3 mousePosition { get { return mouse; } }
		public static bool anyKeyDown { get { return keysNow.Any(k => !keysBefore.Contains(k)) || buttonsNow.Any(b => !buttonsBefore.Contains(b) && buttons.Contains(b)); } }
		public static string inputString { get { return typedThisFrame; } }

		// ---- mouse events ----
		static GameObject hover, pressed;
		/// <summary>The topmost GUI element under the mouse, else the first collider hit from the main camera.</summary>
		internal static GameObject ObjectUnderMouse()
		{
			GUIElement top = null;
			foreach (GUIElement e in Object.FindObjectsOfType(typeof(GUIElement)).Cast<GUIElement>())
				if (e.enabled && e.HitTest(mouse) && (top == null || e.transform.position.z > top.transform.position.z)) top = e;
			if (top != null) return top.gameObject;
			Camera cam = Camera.main;
			RaycastHit hit;
			if (cam != null && Physics.Raycast(cam.ScreenPointToRay(mouse), out hit, Mathf.Infinity, Physics.DefaultRaycastLayers))
				return hit.collider.gameObject;
			return null;
		}
		internal static void SendMouseEvents()
		{
			GameObject now = ObjectUnderMouse();
			if (hover != now)
			{
				if (hover) hover.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
				hover = now;
				if (now) now.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
			}
			if (now) now.SendMessage("OnMouseOver", SendMessageOptions.DontRequireReceiver);
			if (GetMouseButtonDown(0) && now) { pressed = now; now.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver); }
			else if (GetMouseButton(0) && pressed) pressed.SendMessage("OnMouseDrag", SendMessageOptions.DontRequireReceiver);
			if (GetMouseButtonUp(0) && pressed)
			{
				GameObject p = pressed;
				pressed = null;
				p.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
				if (p == now) p.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
