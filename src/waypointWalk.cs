using UnityEngine;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang.Runtime;

[System.Serializable]
public class waypointWalk : MonoBehaviour 
{
	// Movement speed [m/s], aligns this enemy
	public float moveSpeed = 5.0f;
	
	public float relRotationSpeed = 1f;
	
	// How close a waypoint must be until the next one is drawn
	public float pickNextWaypointDistance = 1.5f;
	
	// Should be the same value as in Map.pi:
	// 9.80665 is on Earth at sealevel
	// 1.622 is on the Moon
	public float gravity = 9.81f;
	
	
	public LayerMask mask;
	
	private Vector3 moveVelocity;
	private float moveRotationSpeed;
	
	public void Start() 
	{
		// Turn rate scales with move speed, so faster enemies also turn faster.
		moveRotationSpeed = moveSpeed * relRotationSpeed;
		
		StartCoroutine("Wander");
	}
	
	public IEnumerator Wander()
	{
		// Finding initial waypoint by considering the outlook
		Autowaypoint waypoint = PickWaypointFromScratch(transform.position);
		var position = waypoint.transform.position;
		
		while (true) 
		{			
			// One pick a step: a dead end picks the same waypoint again, and two close waypoints
			// would pick each other for ever within one step.
			if ((waypoint.transform.position - transform.position).sqrMagnitude 
				< pickNextWaypointDistance * pickNextWaypointDistance) 
			{
				waypoint = PickNextWaypoint(waypoint);
				position = waypoint.transform.position;
			}
			
			// Rotate the enemy towards the desired position		
			Rotate(position, -1f, moveRotationSpeed);
			
			// Enemy is slowed down if it faces the wrong direction
			var normalMoveSpeed = Angle(position, -1f);
			// The angle is 0 to 180 degrees, so this maps facing away to 1 and facing the target
			// to 0.
			normalMoveSpeed = normalMoveSpeed / 180f; 
			var speedFactor = 1f - normalMoveSpeed; // How much speed it can get, attenuation
			if(speedFactor > 0f && speedFactor < 1f)
				speedFactor *= speedFactor * speedFactor; // Cube, so that it is not too strong...
			
			moveVelocity = (speedFactor * moveSpeed) * Vector3.forward;
			
			transform.Translate(moveVelocity * Time.deltaTime);
			
			// The movement is performed on a different rate than the while loop above
			yield return new WaitForFixedUpdate();
		}			
	}
	
	public float Angle(Vector3 position, float dir) 
	{
		var fwd = transform.TransformDirection(Vector3.forward);
		// With dir -1 the tangent points from the enemy to the target; y is zeroed so only the
		// heading counts.
		var tangent = dir*(transform.position - position);
		
		fwd.y = 0;
		tangent.y = 0;
		var angle = Vector3.Angle(tangent, fwd);	
		
		return angle;
	}
	
	// Rotates the Enemy towards the next waypoint
	public void Rotate(Vector3 position, float dir, float rotationSpeed) 
	{
		var tangent = dir*(transform.position - position);
		tangent.y = 0f;
		if (tangent.sqrMagnitude < 0.001f) // Dubios value, avoid rotation around the up axis?
			return;
			
		transform.rotation = 
			Quaternion.Slerp(
				transform.rotation, 
				Quaternion.LookRotation(tangent),
				rotationSpeed * Time.deltaTime);
		
		// Roll and pitch are reset so the enemy only turns around the vertical axis.
		transform.eulerAngles = 
			new Vector3(0f, transform.eulerAngles.y, 0f);
	}
	
	// Picks the closest/best waypoint in direction of current view direction
	public Autowaypoint PickNextWaypoint(Autowaypoint currentWaypoint)
	{
		var direction = transform.TransformDirection(Vector3.forward);

		Autowaypoint result = currentWaypoint;

		// Starts below -1, the lowest dot product, so any connected waypoint other than the
		// current one wins.
		float sortValue = 10 * -1;

		foreach(Autowaypoint wp in currentWaypoint.connected)
		{
			var vectorWaypointToMe = Vector3.Normalize(wp.transform.position - 
				transform.position);		
			var help = Vector3.Dot(vectorWaypointToMe, direction);
				
			if (help > sortValue && wp != currentWaypoint)
			{
				sortValue = help;        
				result = wp;
			}
		}
		return result;
	}
	
	// Picks the (closest/best towards view direction) waypoint most visible for point pos	
	public Autowaypoint PickWaypointFromScratch(Vector3 pos)
	{
		var sortValues = new Array();
		var helpWays = new Array();
		var sortValue = 0f;
		Autowaypoint swapWaypoint = null;
		Vector3 vectorWaypointToMe = Vector3.zero;
		var direction = transform.TransformDirection(Vector3.forward);

		foreach(Autowaypoint wp in Autowaypoint.waypoints)
		{
			vectorWaypointToMe = Vector3.Normalize(wp.transform.position - pos);
			
			sortValue = Vector3.Dot(vectorWaypointToMe, direction);
			sortValues.Add(sortValue);
			helpWays.Add(wp);
		}
		
		// Sorting both arrays accordingly (bubble)	
		for(var i = 0; i < sortValues.length - 1; ++i)
		{
			for(var j = i+1; j < sortValues.length; ++j)
			{
				// Sorted in descending order, so waypoints ahead of the facing direction are
				// tested first.
				if((float) sortValues[j] > (float) sortValues[i])
				{
					// Swap both values
					sortValue = (float) sortValues[i];
					sortValues[i] = sortValues[j];
					sortValues[j] = sortValue;
					
					swapWaypoint = (Autowaypoint) helpWays[i];
					helpWays[i] = helpWays[j];
					helpWays[j] = swapWaypoint;
				}
			}
		}
		
		foreach(Autowaypoint help in helpWays)
		{
			// The first waypoint with no obstacle on the capsule path wins; the capsule radius
			// uses the x scale.
			if (!Physics.CheckCapsule(
				pos, help.transform.position,
				transform.localScale.x, mask.value))
				return help;		
        }
	
		// If every path is blocked or there are no waypoints, the closest one is used.
		return Autowaypoint.FindClosest(pos);
	}
}
