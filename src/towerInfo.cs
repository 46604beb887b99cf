using System;

[Serializable]
public class towerInfo : UnityEngine.MonoBehaviour
{
	public int attackNumber;
	public int hudIndex;
	public bool canUpgrade;

	public UnityEngine.GameObject upgradeTower;
	public UnityEngine.GameObject displayBox;
	public UnityEngine.GameObject[] ustBoxes;			//	Upgrade and sell text boxes cued by
														//	 displayControl from vector evaluation
	public UnityEngine.Transform fpsTransform;			//  This is dynamically re-set automatically so appears read-only
	public UnityEngine.Light[] lights;
	
	[UnityEngine.HideInInspector]
	public int gridIndex;								// Will be overwritten by startScript

	public towerInfo() //Constructor, a place to initialize variables before MonoBehaviour instance
	{
	}
	public static float effectSkinWidth = 0.1f;
	/// <summary>
	/// Turns toAim ahead of a moving target by the angle it sweeps in delay seconds, seen from
	/// toAim. The angular rate is |d × v| / |d|², in radians per second. Mathf.Rad2Deg converts it
	/// to degrees.
	/// </summary>
	public static void AimUsingPrediction(UnityEngine.Transform toAim, Pathwalk theTarget, float delay)
	{
		UnityEngine.Vector3 deltaVec = theTarget.thisTransform.position - toAim.position;
		float deltaDist = deltaVec.sqrMagnitude;
		
		// When the target sits on the aim point there is no direction to rotate, so it looks
		// straight at it.
		if (deltaDist > float.Epsilon)
		{
			UnityEngine.Vector3 velocity = theTarget.WorldVelocity();
			UnityEngine.Vector3 cross = UnityEngine.Vector3.Cross(deltaVec, velocity);
			float angle = delay * UnityEngine.Mathf.Rad2Deg * cross.magnitude/deltaDist;
			UnityEngine.Vector3 predictedVec = UnityEngine.Quaternion.AngleAxis(angle, cross) * deltaVec;
			toAim.LookAt(toAim.position + predictedVec);
		}
		else toAim.LookAt(theTarget.thisTransform);
	}
	public static void PerfectSparks(UnityEngine.GameObject sparkObj, UnityEngine.RaycastHit hitInfo)
	{
		UnityEngine.Vector3 displacedPostion;
		UnityEngine.Quaternion shardRotation;
		
		// The effect is lifted effectSkinWidth off the surface along the normal, and its up axis
		// is turned to match the normal.
		displacedPostion = hitInfo.point + effectSkinWidth * hitInfo.normal;
		shardRotation = UnityEngine.Quaternion.FromToRotation (UnityEngine.Vector3.up, hitInfo.normal);
		Instantiate(sparkObj, displacedPostion, shardRotation);
	}
	public virtual void UpdateTargets()
	{
		UnityEngine.Debug.Log("towerInfo: UpdateTargets");
	}
	public virtual void SetShader(bool fadeOut)
	{
	}
	public virtual void SetTransparency(float t, float tFPS, bool theFPSTower)
	{
	}
	public virtual void EnterFirstPersonView()
	{
	}
	public virtual void ReEnteringFPV()
	{
	}
	public virtual void MouseLook(bool state)
	{
	}
	/// <summary>
	/// The base returns null rather than an empty enumerator, so a caller must not iterate or start
	/// it without an override.
	/// </summary>
	public virtual System.Collections.IEnumerator SellTower(bool upgrade) //Tower system called from hudControl
	{
		return null;
	}
}
