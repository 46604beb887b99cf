// Plain stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, Event): OnGUI runs each
// frame, once per input event and once to repaint; Button is true on the frame a click is released
// inside it; TextField takes typed characters while it has keyboard focus. Nothing is drawn: the
// text of each control drawn in the repaint pass is kept in Host.drawnText.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Used = 12 }

	public sealed class Event
	{
		public EventType type = EventType.Repaint;
		public KeyCode keyCode;
		public char character;
		public Vector2 mousePosition;
		public static Event current;

		public static Event KeyboardEvent(string key)
		{
			// Unity's KeyboardEvent also reads modifier prefixes such as ^, #, & or %, but this
			// stub does not: the whole string must be a key name, or KeyByName throws.
			return new Event { type = EventType.KeyDown, keyCode = Input.KeyByName(key) };
		}
		public void Use() { type = EventType.Used; }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public override bool Equals(object obj)
		{
			Event e = obj as Event;
			if (e == null) return false;
			if (isKey) return type == e.type && keyCode == e.keyCode;
			return type == e.type && mousePosition == e.mousePosition;
		}
		public override int GetHashCode() { return (int)type * 1000 + (int)keyCode; }
	}

	public class RectOffset
	{
		public int top;
		public RectOffset() {}
	}
	public class GUIStyle
	{
		public RectOffset padding = new RectOffset();
		public Vector2 contentOffset;
		public GUIStyle() {}
	}
	public sealed class GUILayoutOption {}

	public static class GUI
	{
		public static bool enabled = true;
		public static bool changed;
		public static Color backgroundColor = Color.white;

		static readonly List<Vector2> groups = new List<Vector2>();
		static int controlId;
		static int keyboardControl;
		static string nextName;
		static string pendingFocus;
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		static string focusedName = "";
		static float layoutY;

		internal static void Reset()
		{
			enabled = true; changed = false; keyboardControl = 0; nextName = null; pendingFocus = null; focusedName = "";
			names.Clear(); groups.Clear();
			backgroundColor = Color.white;
		}

		/// <summary>Runs OnGUI of each behaviour once per input event of the frame, then once to repaint.</summary>
		internal static void RunOnGUI(List<MonoBehaviour> behaviours)
		{
			List<Event> events = new List<Event>();
			Vector2 mp = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			foreach (KeyCode k in Input.KeysDownThisFrame) events.Add(new Event { type = EventType.KeyDown, keyCode = k, mousePosition = mp });
			foreach (char c in Input.inputString) events.Add(new Event { type = EventType.KeyDown, character = c, keyCode = c == '\b' ? KeyCode.Backspace : c == '\n' ? KeyCode.Return : KeyCode.None, mousePosition = mp });
			foreach (KeyCode k in Input.KeysUpThisFrame) events.Add(new Event { type = EventType.KeyUp, keyCode = k, mousePosition = mp });
			if (Input.GetMouseButtonDown(0)) events.Add(new Event { type = EventType.MouseDown, mousePosition = mp });
			if (Input.GetMouseButtonUp(0)) events.Add(new Event { type = EventType.MouseUp, mousePosition = mp });
			events.Add(new Event { type = EventType.Repaint, mousePosition = mp });
			Host.drawnText.Clear();
			// Unity also sends a Layout event before each event, but this stub does not. OnGUI
			// sees only the key and mouse events collected above, then Repaint.
			foreach (Event e in events)
			{
				controlId = 0;
				names.Clear();
				foreach (MonoBehaviour m in behaviours)
				{
					if (!m.Running) continue;
					Event.current = e;
					groups.Clear();
					layoutY = 0;
					enabled = true;
					changed = false;
					m.Call("OnGUI", null);
				}
				focusedName = names.ContainsKey(keyboardControl) ? names[keyboardControl] : "";
			}
			Event.current = null;
		}

		static Rect Place(Rect r)
		{
			Vector2 o = Vector2.zero;
			foreach (Vector2 g in groups) o += g;
			return new Rect(r.x + o.x, r.y + o.y, r.width, r.height);
		}
		static int NextControl()
		{
			int id = ++controlId;
			if (nextName != null) { names[id] = nextName; if (pendingFocus == nextName) { keyboardControl = id; pendingFocus = null; } }
			nextName = null;
			return id;
		}
		static void Drawn(string text) { if (Event.current != null && Event.current.type == EventType.Repaint && !string.IsNullOrEmpty(text)) Host.drawnText.Add(text); }
		/// <summary>
		/// Unity's Button needs the press to have started on that same control. Here any mouse-up
		/// inside the offset rect counts, with no matching mouse-down.
		/// </summary>
		static bool Released(Rect r)
		{
			Event e = Event.current;
			return enabled && e != null && e.type == EventType.MouseUp && Place(r).Contains(e.mousePosition);
		}

		public static void BeginGroup(Rect position) { groups.Add(new Vector2(position.x, position.y)); }
		public static void EndGroup() { if (groups.Count > 0) groups.RemoveAt(groups.Count - 1); }

		public static void Label(Rect position, string text) { NextControl(); Drawn(text); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
		public static void Label(Rect position, Texture image, GUIStyle style) { NextControl(); }
		public static void Box(Rect position, string text) { NextControl(); Drawn(text); }
		public static void Box(Rect position, string text, GUIStyle style) { Box(position, text); }
		public static void Box(Rect position, Texture image, GUIStyle style) { NextControl(); }

		public static bool Button(Rect position, string text) { NextControl(); Drawn(text); return Released(position); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, text); }
		public static bool Button(Rect position, Texture image) { NextControl(); return Released(position); }

		public static string TextField(Rect position, string text, GUIStyle style) { return TextField(position, text, -1); }
		public static string TextField(Rect position, string text, int maxLength)
		{
			int id = NextControl();
			Event e = Event.current;
			text = text ?? "";
			if (enabled && e != null)
			{
				if (e.type == EventType.MouseDown && Place(position).Contains(e.mousePosition)) keyboardControl = id;
				else if (e.type == EventType.KeyDown && keyboardControl == id && e.character != 0)
				{
					string before = text;
					// This stub only deletes the last character or appends at the end. Unity's
					// TextField edits at the cursor and handles arrow keys and selection.
					if (e.character == '\b') { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
					else if (e.character != '\n' && e.character != '\t' && (maxLength < 0 || text.Length < maxLength)) text += e.character;
					if (text != before) { changed = true; e.Use(); }
				}
			}
			Drawn(text);
			return text;
		}

		public static void SetNextControlName(string name) { nextName = name; }
		public static void FocusControl(string name)
		{
			KeyValuePair<int, string> found = names.FirstOrDefault(kv => kv.Value == name);
			if (found.Value != null) { keyboardControl = found.Key; pendingFocus = null; }
			else pendingFocus = name;
			focusedName = name;
		}
		public static string GetNameOfFocusedControl() { return focusedName; }

		internal static Rect NextLayoutRect(float height)
		{
			Rect r = new Rect(0, layoutY, Screen.width, height);
			layoutY += height;
			return r;
		}
	}

	public static class GUILayout
	{
		/// <summary>
		/// The options are ignored here. Each label gets a full-width row 20 pixels high below the
		/// one before, where Unity sizes it from the style and content.
		/// </summary>
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Label(GUI.NextLayoutRect(20), text); }
	}
}
