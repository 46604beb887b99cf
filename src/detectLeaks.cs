/*
 * Counts loaded textures, meshes, GameObjects, components and materials while the L key is held or
 * continuousUpdate is set, and lists them on screen. Start runs as an endless coroutine that fills
 * countList, and OnGUI reads it.
 */
using UnityEngine;
using System.Collections;
using System;

using Object = UnityEngine.Object;

[Serializable]
public class detectLeaks : MonoBehaviour {
	public bool continuousUpdate = false;
	
	int[] countList;
	
	public IEnumerator Start() {
		
		// Has seven slots, but only indices 1 and 3 to 6 are written or shown.
		countList = new int[7];
		
		while (true) {
			if (continuousUpdate || Input.GetKey ("l")) {
				countList[1] = Object.FindObjectsOfType(typeof(Texture)).Length;
				// A yield after each search spreads the five scans over separate frames.
				yield return null;
				countList[3] = Object.FindObjectsOfType(typeof(Mesh)).Length;
				yield return null;
				countList[4] = Object.FindObjectsOfType(typeof(GameObject)).Length;
				yield return null;
				countList[5] = Object.FindObjectsOfType(typeof(Component)).Length;
				yield return null;
				countList[6] = Object.FindObjectsOfType(typeof(Material)).Length;
			}
			yield return null;
		}
	}
	
	public void OnGUI() {
		if (continuousUpdate || Input.GetKey ("l")) {
			GUILayout.Label("Textures " + countList[1]);
			GUILayout.Label("Meshes " + countList[3]);
			GUILayout.Label("GameObjects " + countList[4]);
			GUILayout.Label("Components " + countList[5]);
			GUILayout.Label("Materials " + countList[6]);
		}
	}
}
