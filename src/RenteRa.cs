/*
 * Static maths helpers for random delays, line and curve fits through points, easing curves, and
 * rounding game numbers to tidy steps.
 */
using UnityEngine;
using System;
using UnityScript.Lang;
using Boo.Lang;

[Serializable]
public class RenteRa : MonoBehaviour
{
	public static float pauseRelRange = 0.3F;
	public static float rootTwoOverTwo = 0.70710677F;
	public static float oneOverOneEighty = 0.0055555557F;
	public static bool interpolationStart = true;
	
	public static float RandomPause(float delay)
	{
		// Scales delay by a factor between 0.7 and 1.3; a delay of 2 gives 1.4 to 2.6.
		return (UnityEngine.Random.Range((1 - pauseRelRange), (1 + pauseRelRange)) * delay);
	}
	
	public static float[] PiecewiseParameters(float p0x, float p0y, float p1x, float p1y, float p2x, float p2y)
	{
		// Layout: [break x, slope and intercept of line p0-p1, slope and intercept of line p1-p2].
		// For (0,0),(1,2),(3,2) this gives [1, 2, 0, 0, 2]. Equal x values divide by zero.
		var array = new float[5];
		array[0] = p1x;
		array[1] = ((p1y - p0y) / (p1x - p0x));
		array[2] = (((p0y * p1x) - (p0x * p1y)) / (p1x - p0x));
		array[3] = ((p2y - p1y) / (p2x - p1x));
		array[4] = (((p1y * p2x) - (p1x * p2y)) / (p2x - p1x));
		return array;
	}
	
	public static float InterpolatePiecewise(float[] p, float t)
	{
		if ((p.Length == 5)) {
			// Also records in interpolationStart which segment was used; a wrong-length array
			// returns 0 and leaves that flag as it was.
			if ((t < p[0])) {
				interpolationStart = true;
				return ((p[1] * t) + p[2]);
			}
			else {
				interpolationStart = false;
				return ((p[3] * t) + p[4]);
			}
		}
		else
			return 0;
	}
	
	public static Vector3 ThreePointInterpolation(float p0x, float p0y, float p1x, float p1y, float p2x, float p2y)
	{
		var xSquared = new Vector3(p0x * p0x, p1x * p1x, p2x * p2x);
		var xs = new Vector3(p0x, p1x, p2x);
		var ones = new Vector3(1, 1, 1);
		var ys = new Vector3(p0y, p1y, p2y);
		var coefficients = new Vector3(0, 0, 0);
		// Uses Cramer's rule for y = a x² + b x + c through the three points and returns (a, b, c)
		// for EvaluateQuadratic. (0,0),(1,1),(2,4) gives (1, 0, 0). Repeated x values leave the
		// zero vector.
		var det = Determinant(xSquared, xs, ones);
		if (!Mathf.Approximately(det, 0)) {
			coefficients[0] = Determinant(ys, xs, ones);
			coefficients[1] = Determinant(xSquared, ys, ones);
			coefficients[2] = Determinant(xSquared, xs, ys);
			coefficients = coefficients / det;
		}
		return coefficients;
	}
	
	public static float Determinant(Vector3 x, Vector3 y, Vector3 z)
	{
		return (((x[0] * ((y[1] * z[2]) - (z[1] * y[2]))) + (y[0] * ((z[1] * x[2]) - (x[1] * z[2])))) + (z[0] * ((x[1] * y[2]) - (y[1] * x[2]))));
	}
	
	public static float EvaluateQuadratic(Vector3 abc, float t)
	{
		return ((((abc[0] * t) * t) + (abc[1] * t)) + abc[2]);
	}
	
	public static Vector3 DivideVectors(Vector3 v1, Vector3 v2)
	{
		var result = new Vector3();
		for (var i = 0; i < 3; i = i + 1) {
			if (!Mathf.Approximately(v2[i], 0))
				result[i] = (v1[i] / v2[i]);
			else
				result[i] = 0;
		}
		return result;
	}
	
	public static float EasyEase(float linT)
	{
		// Maps 0, 0.5 and 1 to themselves: 0.25 becomes 0.125 and 0.75 becomes 0.875. The input is
		// clamped through EaseIn and EaseOut.
		if ((linT > 0.5f)) {
			return (2 * (EaseOut(linT) - 0.5f));
		}
		else
			return (2 * EaseIn(linT));
	}
	
	public static float EaseOut(float t)
	{
		var a = Mathf.Clamp01(t);
		return (a * (2 - a));
	}
	
	public static float EaseIn(float t)
	{
		var a = Mathf.Clamp01(t);
		return (a * a);
	}
	
	public static float Envelope(float t)
	{
		var a = EaseOut(t);
		// Zero at t = 0 and t ≥ 1, with a single bump between them.
		return ((((4 * a) * (1 - a)) * (1 - a)) * (2 - a));
	}
	
	public static int GameRounding(float amount)
	{
		int index;
		if ((amount > 0)) {
			// The step follows the magnitude of half the amount. Below 20 it rounds to the nearest
			// whole number, at least 1. From 20 to 199 it uses steps of 5, then 10 up to 1999, 50
			// up to 19999, 100 up to 199999, and 500 above that. Amounts of zero or less return 0.
			var i = Mathf.Max(0, Mathf.FloorToInt(Mathf.Log10(0.5f * amount)));
			index = i;
			switch (index) {
			case 0:
				return Mathf.Max(1, Mathf.RoundToInt(amount));
			case 1:
				return (Mathf.RoundToInt(amount / 5) * 5);
			case 2:
				return (Mathf.RoundToInt(amount / 10) * 10);
			case 3:
				return (Mathf.RoundToInt(amount / 50) * 50);
			case 4:
				return (Mathf.RoundToInt(amount / 100) * 100);
			default:
				return (Mathf.RoundToInt(amount / 500) * 500);
			}
		}
		return 0;
	}
}
