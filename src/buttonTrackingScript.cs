/*
 * Moves this object to the viewport position of trackingPoint inside the camera's sub-rectangle.
 * When that point lies outside a boundary inset by the size of theMaxButton, it is pulled along
 * the line from the rect center onto the boundary edge. OnEnable must run first, because it caches
 * the rect offset R, the scale M, the center, the boundary and the diagonal slope that LateUpdate
 * uses.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class buttonTrackingScript : MonoBehaviour
{
    public Camera theCamera;
    public cameraScreenAspect theRect;
    public Transform theMaxButton;

	[HideInInspector]
	public Vector3 trackingPoint;
	
	private Transform thisTransform;
	private Rect localBoundary;
	private Vector3 R;
	private Matrix4x4 M;
	private Vector3 rectCenter;
	private float slope;

    public virtual void Awake()
    {
        thisTransform = transform;
    }
    public virtual void OnEnable ()
	{
		float newXMax = 0;
		float newYMax = 0;
		Rect newRect = new Rect();
		// R and M map full-screen viewport coordinates into the camera rect as R + M·p. For
		// example, a rect starting at x 0.5 with width 0.5 maps viewport x 0.4 to 0.7.
		R = new Vector3(theCamera.rect.xMin, theCamera.rect.yMin);
		M = Matrix4x4.identity;
		M[0, 0] = theCamera.rect.width;
		M[1, 1] = theCamera.rect.height;
		newRect = theRect.currentRect;
		newRect.xMin = 0f;
		newRect.width = 1f;
		rectCenter = (new Vector3(newRect.xMin, newRect.yMin)) + (0.5f * new Vector3(newRect.width, newRect.height));
		// The boundary shrinks by the button's scale so the whole button stays inside the rect.
		newXMax = newRect.width - theMaxButton.localScale.x;
		newYMax = newRect.height - theMaxButton.localScale.y;
		// Centered on the origin, because points are tested relative to rectCenter.
		localBoundary = new Rect((0.5f * -1) * newXMax, (0.5f * -1) * newYMax, newXMax, newYMax);
		slope = newYMax / newXMax;
	}
	
	public virtual void LateUpdate ()
	{
		Vector3 edge;
		Vector3 corner;
		Vector3 theViewportPoint = (R + M.MultiplyPoint3x4(theCamera.WorldToViewportPoint(trackingPoint)));
		theViewportPoint.z = 0;
		Vector3 pointToRect = (theViewportPoint - rectCenter) - R;
		if ( !(localBoundary.Contains(pointToRect)) )
		{
			// The two diagonals y = ±slope·x divide the plane into top, left, right and bottom
			// regions, each paired with one boundary corner and an edge direction.
			if ( pointToRect.y > (pointToRect.x * slope) )
			{
				if ( pointToRect.y > (-pointToRect.x * slope) )
				{
					corner = new Vector3(localBoundary.xMax, localBoundary.yMax);
					edge = (new Vector3(localBoundary.xMin, localBoundary.yMax)) - corner;
				}
				else
				{
					corner = new Vector3(localBoundary.xMin, localBoundary.yMax);
					edge = (new Vector3(localBoundary.xMin, localBoundary.yMin)) - corner;
				}
			}
			else
			{
				if ( pointToRect.y > (-pointToRect.x * slope) )
				{
					corner = new Vector3(localBoundary.xMax, localBoundary.yMin);
					edge = (new Vector3(localBoundary.xMax, localBoundary.yMax)) - corner;
				}
				else
				{
					corner = new Vector3(localBoundary.xMin, localBoundary.yMin);
					edge = (new Vector3(localBoundary.xMax, localBoundary.yMin)) - corner;
				}
			}
			// Scales the point by (corner×edge)·(p×edge)/|p×edge|² so it lands on that edge. For
			// example, with a half-width of 1, p (2, 0.5) on the right side gives a factor of 0.5
			// and the result (1, 0.25).
			Vector3 pointCross = Vector3.Cross(pointToRect, edge);
			Vector3 cornerCross = Vector3.Cross(corner, edge);
			pointToRect *= Vector3.Dot(cornerCross, pointCross);
			pointToRect /= pointCross.sqrMagnitude;
			theViewportPoint = (pointToRect + rectCenter) + R;
		}
		thisTransform.position = theViewportPoint;
	}
	
}
