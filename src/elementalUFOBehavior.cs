/*
 * Blends _TintColor from the recorded color toward the spark flash color, and fades it through
 * alpha.
 */
using UnityEngine;

[System.Serializable]
public class elementalUFOBehavior : ufoBastoidBehavior {

private Color renBaseColor;

public override void GetBaseProperty(Material mat) {
	if (mat.HasProperty("_TintColor"))
		renBaseColor = mat.GetColor("_TintColor");
}

public override void SetBaseProperty(Material mat, float t) {
	Color lerped = Color.Lerp(renBaseColor, sparkBastoidBehavior.flashColor, t);
	mat.SetColor("_TintColor", lerped);
}

public override void SetTransparency(Material mat, float t) {
	Color color = mat.GetColor("_TintColor");
	// Alpha is half of t: t = 1 gives 0.5 and t = 0 gives full transparency.
	color.a = 0.5f * t;
	mat.SetColor("_TintColor", color);
}
}
