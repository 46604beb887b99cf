/*
 * Flash and fade overrides for materials with a _TintColor, blending from the recorded color
 * toward the shared spark flash color.
 */
using UnityEngine;

[System.Serializable]
public class elementalBastoidBehavior : mechBastoidBehavior {

private Color renBaseColor;

public override void GetBaseProperty(Material mat) {
	if (mat.HasProperty("_TintColor"))
		renBaseColor = mat.GetColor("_TintColor");
}

public override void SetBaseProperty(Material mat, float t) {
	Color lerped = Color.Lerp(renBaseColor, sparkBastoidBehavior.flashColor, t);
	// Alpha stays at half of currentAlpha, matching SetTransparency's scale, so a flash keeps the
	// current fade.
	lerped.a = 0.5f * currentAlpha;
	mat.SetColor("_TintColor", lerped);
}

public override void SetTransparency(Material mat, float t) {
	Color color = mat.GetColor("_TintColor");
	color.a = 0.5f * t;
	mat.SetColor("_TintColor", color);
}
}
