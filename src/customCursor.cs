/*
 * Each frame, places this object at the mouse position as 0–1 screen fractions, with z zero.
 */
using UnityEngine;
using System;

using Object = UnityEngine.Object;

[Serializable]
public class customCursor : MonoBehaviour {
	
	public void Update() {
		transform.localPosition = new Vector3( Input.mousePosition.x / Screen.width,
								Input.mousePosition.y / Screen.height );
	}
}
