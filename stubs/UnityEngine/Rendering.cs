// Plain stand-in for Unity's rendering types (renderers, materials, shaders, textures, lights, particles, gizmos):
// no renderer draws anything. They are objects that keep what is set on them and give it back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool isEnabled = true;
		Material[] mats = new Material[0];
		// Which slots hold this renderer's own copy; a copy made by Instantiate starts owning none.
		[NonSerialized] bool[] owned = new bool[0];

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

		bool Owned(int i) { return owned != null && i < owned.Length && owned[i]; }

		void SetOwned(int i, bool value)
		{
			if (owned == null || owned.Length < mats.Length) Array.Resize(ref owned, mats.Length);
			owned[i] = value;
		}

		// The first access through material/materials replaces a shared material by a copy of it, as Unity does.
		Material Instance(int i)
		{
			if (mats[i] != null && !Owned(i))
			{
				Material copy = new Material(mats[i]);
				copy.name = mats[i].name + " (Instance)";
				mats[i] = copy;
				SetOwned(i, true);
			}
			return mats[i];
		}

		public Material material
		{
			get { return mats.Length > 0 ? Instance(0) : null; }
			set
			{
				if (mats.Length == 0) mats = new Material[1];
				mats[0] = value;
				SetOwned(0, true);
			}
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < mats.Length; i++) Instance(i);
				return (Material[])mats.Clone();
			}
			set
			{
				mats = value == null ? new Material[0] : (Material[])value.Clone();
				owned = new bool[mats.Length];
				for (int i = 0; i < owned.Length; i++) owned[i] = true;
			}
		}

		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set
			{
				if (mats.Length == 0) mats = new Material[1];
				mats[0] = value;
				SetOwned(0, false);
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mats.Clone(); }
			set
			{
				mats = value == null ? new Material[0] : (Material[])value.Clone();
				owned = new bool[mats.Length];
			}
		}
	}

	public class MeshRenderer : Renderer {}

	public class ParticleRenderer : Renderer {}

	// Nothing reads a line's points, widths or colours back, so none are kept.
	public class LineRenderer : Renderer
	{
		public void SetPosition(int index, Vector3 position) {}

		public void SetWidth(float start, float end) {}

		public void SetColors(Color start, Color end) {}
	}

	public class TrailRenderer : Renderer
	{
		bool autoDestruct;

		public float time = 5f;

		// A trail that is left alone fades within its time; with autodestruct set its object then goes, as in Unity.
		public bool autodestruct
		{
			get { return autoDestruct; }
			set
			{
				autoDestruct = value;
				if (value && gameObject && !gameObject.isPrefab) Object.Destroy(gameObject, time);
			}
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		// No shader files here: any name is found, and the same name gives the same shader.
		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s) || !s)
			{
				s = new Shader();
				s.name = name;
				shaders[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		Shader matShader;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			matShader = shader;
		}

		public Material(Material source)
		{
			matShader = source.matShader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		protected internal override Object CloneForInstantiate()
		{
			Material copy = (Material)base.CloneForInstantiate();
			copy.colors = new Dictionary<string, Color>();
			copy.floats = new Dictionary<string, float>();
			copy.offsets = new Dictionary<string, Vector2>();
			copy.scales = new Dictionary<string, Vector2>();
			copy.CopyPropertiesFromMaterial(this);
			return copy;
		}

		public Shader shader { get { return matShader; } set { matShader = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		// A material has the properties that were given to it.
		public bool HasProperty(string propertyName)
		{
			return colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName)
				|| offsets.ContainsKey(propertyName) || scales.ContainsKey(propertyName);
		}

		public Color GetColor(string propertyName)
		{
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : Color.clear;
		}

		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }

		public float GetFloat(string propertyName)
		{
			float f;
			return floats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }

		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }

		public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; }

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 v;
			return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
		}

		public Vector2 GetTextureScale(string propertyName)
		{
			Vector2 v;
			return scales.TryGetValue(propertyName, out v) ? v : Vector2.one;
		}

		// Colors and floats that both materials have are interpolated, t clamped to 0..1.
		public void Lerp(Material start, Material end, float t)
		{
			foreach (KeyValuePair<string, Color> kv in new List<KeyValuePair<string, Color>>(start.colors))
			{
				Color e;
				if (end.colors.TryGetValue(kv.Key, out e)) colors[kv.Key] = Color.Lerp(kv.Value, e, t);
			}
			foreach (KeyValuePair<string, float> kv in new List<KeyValuePair<string, float>>(start.floats))
			{
				float e;
				if (end.floats.TryGetValue(kv.Key, out e)) floats[kv.Key] = Mathf.Lerp(kv.Value, e, t);
			}
		}

		public void CopyPropertiesFromMaterial(Material mat)
		{
			foreach (KeyValuePair<string, Color> kv in new List<KeyValuePair<string, Color>>(mat.colors)) colors[kv.Key] = kv.Value;
			foreach (KeyValuePair<string, float> kv in new List<KeyValuePair<string, float>>(mat.floats)) floats[kv.Key] = kv.Value;
			foreach (KeyValuePair<string, Vector2> kv in new List<KeyValuePair<string, Vector2>>(mat.offsets)) offsets[kv.Key] = kv.Value;
			foreach (KeyValuePair<string, Vector2> kv in new List<KeyValuePair<string, Vector2>>(mat.scales)) scales[kv.Key] = kv.Value;
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public enum TextureFormat { ARGB32 = 5 }

	// Nothing reads a texture's pixels back, so none are kept.
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		public void SetPixel(int x, int y, Color color) {}

		public void Apply() {}
	}

	public class Mesh : Object {}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
	}

	// Particles are not simulated: an emitter never holds any (particleCount is 0).
	public class ParticleEmitter : Component
	{
		bool emitting = true;

		public float minEmission = 50f;
		public float maxEmission = 50f;

		public bool emit
		{
			get { return emitting; }
			set
			{
				emitting = value;
				ParticleAnimator.CheckAutodestruct(gameObject);
			}
		}

		public int particleCount { get { return 0; } }

		public void Emit(int count) {}
	}

	public class ParticleAnimator : Component
	{
		bool autoDestruct;
		Color[] colors = { Color.white, Color.white, Color.white, Color.white, Color.white };

		// With autodestruct set, the object goes once its emitter has stopped and no particle is left,
		// which here is as soon as emit is off.
		public bool autodestruct
		{
			get { return autoDestruct; }
			set
			{
				autoDestruct = value;
				CheckAutodestruct(gameObject);
			}
		}

		// Hands out a copy, as Unity does: changes count once the array is set back.
		public Color[] colorAnimation
		{
			get { return (Color[])colors.Clone(); }
			set { colors = (Color[])value.Clone(); }
		}

		internal static void CheckAutodestruct(GameObject go)
		{
			if (!go || go.isPrefab) return;
			ParticleAnimator animator = (ParticleAnimator)go.GetComponent(typeof(ParticleAnimator));
			ParticleEmitter emitter = (ParticleEmitter)go.GetComponent(typeof(ParticleEmitter));
			if (animator && animator.autoDestruct && (!emitter || !emitter.emit)) Object.Destroy(go);
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to) {}
	}
}
