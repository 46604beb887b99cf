// Plain stand-in for Unity's PlayerPrefs: kept in a text file, written on each change, so values last
// from one run to the next. The file is $PLAYERPREFS_PATH, else ~/.config/WidgetTD/prefs.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static bool loaded;

		public static string path
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
				if (!string.IsNullOrEmpty(p)) return p;
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WidgetTD", "prefs.txt");
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
				char c = s[++i];
				b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return b.ToString();
		}

		/// <summary>Reads the file again (the host's part calls it when the path changes).</summary>
		internal static void Load()
		{
			values.Clear();
			loaded = true;
			string file = path;
			if (!File.Exists(file)) return;
			foreach (string line in File.ReadAllLines(file))
			{
				string[] f = line.Split('\t');
				if (f.Length != 3) continue;
				string key = Unescape(f[1]);
				if (f[0] == "i") values[key] = int.Parse(f[2], CultureInfo.InvariantCulture);
				else if (f[0] == "f") values[key] = float.Parse(f[2], CultureInfo.InvariantCulture);
				else values[key] = Unescape(f[2]);
			}
		}
		public static void Save()
		{
			string file = path;
			string dir = Path.GetDirectoryName(file);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			StringBuilder b = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : kv.Value is int ? ((int)kv.Value).ToString(CultureInfo.InvariantCulture) : Escape((string)kv.Value);
				b.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(v).Append('\n');
			}
			File.WriteAllText(file, b.ToString());
		}
		static void Ensure() { if (!loaded) Load(); }
		/// <summary>
		/// Every set rewrites the whole file, unlike Unity, which keeps changes in memory until
		/// Save or quit.
		/// </summary>
		static void Set(string key, object value) { Ensure(); values[key] = value; Save(); }
		static T Get<T>(string key, T defaultValue) { Ensure(); object v; return values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static bool HasKey(string key) { Ensure(); return values.ContainsKey(key); }
		public static void DeleteAll() { Ensure(); values.Clear(); Save(); }
	}
}
