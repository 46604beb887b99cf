using UnityEngine;

[System.Serializable]
public class rotateAroundY : MonoBehaviour
{
	public float rotationSpeed = 90.0f;	// degrees per second
	
	public void Update()
	{
		// Turned by the real-time delta, like the other display scripts, so the logo keeps turning
		// while the game is paused; Update only runs while enabled.
		transform.Rotate(0, rotationSpeed * gameControllerScript.realTimeDelta, 0);
	}
}
