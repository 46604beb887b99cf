/*
 * Blends _TintColor from the color recorded by GetBaseProperty toward the shared spark flash color
 * as t goes from 0 to 1.
 */
using UnityEngine;

[System.Serializable]
public class elementalCircleBehavior : circleBastoidBehavior {

private Color renBaseColor;

public override void GetBaseProperty(Material mat) {
	if (mat.HasProperty("_TintColor"))
		renBaseColor = mat.GetColor("_TintColor");
}

public override void SetBaseProperty(Material mat, float t) {
	Color lerped = Color.Lerp(renBaseColor, sparkBastoidBehavior.flashColor, t);
	mat.SetColor("_TintColor", lerped);
}
}
