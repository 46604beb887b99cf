// Plain stand-in for Unity's GUI elements (GUIElement, GUITexture, GUIText, TextAnchor): nothing is drawn.
// They keep what is set on them; HitTest works on the screen rect Unity would have drawn them in.
using System;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }

	public class GUIElement : Behaviour
	{
		// Whether a point in screen pixels (origin bottom left) lies on the element.
		public virtual bool HitTest(Vector3 screenPosition) { return false; }
	}

	public class GUITexture : GUIElement
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;

		// As Unity placed it: the object's position in viewport units, its x/y scale as a fraction of the screen
		// centred there, and pixelInset added in pixels.
		public override bool HitTest(Vector3 screenPosition)
		{
			Vector3 pos = transform.position, scale = transform.localScale;
			float w = scale.x * Screen.width, h = scale.y * Screen.height;
			float x = pos.x * Screen.width - w * 0.5f + pixelInset.x;
			float y = pos.y * Screen.height - h * 0.5f + pixelInset.y;
			return new Rect(x, y, w + pixelInset.width, h + pixelInset.height).Contains(screenPosition);
		}
	}

	public class GUIText : GUIElement
	{
		Material mat;

		public string text = "";
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public int fontSize;
		public Vector2 pixelOffset;

		// Without a material of its own, the text has the font's: a white one, made on first use.
		public Material material
		{
			get
			{
				if (!mat)
				{
					mat = new Material(Shader.Find("GUI/Text Shader"));
					mat.name = "Font Material";
					mat.color = Color.white;
				}
				return mat;
			}
			set { mat = value; }
		}

		// No font metrics here: each character is taken as 0.6 of the font size wide and each line as
		// the font size high (16 when fontSize is 0), placed at the object's viewport position by anchor.
		public override bool HitTest(Vector3 screenPosition)
		{
			float size = fontSize > 0 ? fontSize : 16f;
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = Math.Max(longest, line.Length);
			float w = longest * size * 0.6f, h = lines.Length * size;
			Vector3 pos = transform.position;
			float x = pos.x * Screen.width + pixelOffset.x;
			float y = pos.y * Screen.height + pixelOffset.y;
			int column = (int)anchor % 3, row = (int)anchor / 3;
			x -= column * w * 0.5f;
			y -= (2 - row) * h * 0.5f;
			return new Rect(x, y, w, h).Contains(screenPosition);
		}
	}
}
