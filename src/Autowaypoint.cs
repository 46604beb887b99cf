using UnityEngine;
using Array = UnityScript.Lang.Array;

[System.Serializable]
public class Autowaypoint : MonoBehaviour
{
	// Every Autowaypoint in the level.
	public static Array waypoints = new Array();
	// The other waypoints this one reaches in a straight line with no collider in the way.
	public Array connected = new Array();
	
	public void Awake()
	{
		// Linked both ways with the waypoints already there, so the links are all in place once the
		// level's Awakes have run: a walker's Start may come before any waypoint's.
		foreach (Autowaypoint other in waypoints)
		{
			if (!Physics.Linecast(transform.position, other.transform.position))
			{
				connected.Add(other);
				other.connected.Add(this);
			}
		}
		waypoints.Add(this);
	}
	
	public void OnDestroy()
	{
		// The list is static and outlives the level, so a waypoint leaves it with its level.
		waypoints.Remove(this);
	}
	
	// The nearest waypoint to pos, or null when the level has none.
	public static Autowaypoint FindClosest(Vector3 pos)
	{
		Autowaypoint closest = null;
		float closestDistance = Mathf.Infinity;
		foreach (Autowaypoint cur in waypoints)
		{
			float distance = (cur.transform.position - pos).sqrMagnitude;
			if (distance < closestDistance)
			{
				closestDistance = distance;
				closest = cur;
			}
		}
		return closest;
	}
}
