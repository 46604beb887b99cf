using System.Collections;
using UnityEngine;

[System.Serializable]
public class splashSceneController : MonoBehaviour
{
	// Seconds the intro splash shows; gameControllerScript.DelayedQuit waits delay + 1 on the quit splash.
	public static float delay = 5.0f;
	// Set by gameControllerScript.LoadSplashScene: true for the intro splash on the way into the
	// game, false for the splash shown when a demo quits.
	public static bool loadScene;
	
	public IEnumerator Start () {
		LevelLoadFade.FinishedLoading(true);    // let the LevelLoadFade script know the splash scene is loaded
		
		// The quit splash only stays up: gameControllerScript.DelayedQuit reads the keys and quits.
		if (!loadScene) yield break;
		
		// The intro splash shows for delay seconds, or until a key is pressed.
		float startTime = 0;
		while (startTime < delay && !Input.anyKeyDown) {
			yield return null;
			startTime += Time.deltaTime;
		}
		// loadScene is read again: a quit started meanwhile loads the quit splash (loadScene false),
		// and the game must not be loaded over it.
		if (gameControllerScript.gc && loadScene)
			gameControllerScript.gc.NewGame();
	}
}
