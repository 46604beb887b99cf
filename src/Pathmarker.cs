/*
 * Marks a waypoint that can link to a next marker; when selected in the editor, it draws a line to
 * that marker, red if a collider lies between them and green otherwise.
 */
using UnityEngine;

[System.Serializable]
public class Pathmarker : MonoBehaviour {

	[HideInInspector]
	public int orderNumber ;
	[HideInInspector]
	public Transform thisTransform ;
	[HideInInspector]
	public bool endOfPath ;
	[HideInInspector]
	public Pathmarker nextMarker;

	public void Awake () {
		thisTransform = transform;
	}

	public void OnDrawGizmosSelected () {

		Vector3 fromPos = new Vector3();
		Vector3 toPos = new Vector3();
		// Check and see if there's a next pathmarker to draw the line to

			if (nextMarker) {
				fromPos = transform.position;
				// Both ends are flattened to y = 0, so the check ignores marker heights.
				fromPos.y = 0;
				toPos = nextMarker.transform.position;
				toPos.y = 0;

				if(Physics.Linecast(fromPos, toPos)) {
				Gizmos.color = Color.red;
				Gizmos.DrawLine (fromPos, toPos);
				}
				else {
				Gizmos.color = Color.green;
				Gizmos.DrawLine (fromPos, toPos);
				}
			}
	}
}
