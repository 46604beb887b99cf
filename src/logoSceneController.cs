using System.Collections;
using UnityEngine;

[System.Serializable]
public class logoSceneController : MonoBehaviour
{
    public float fallDelay = 3.0f;
    public float fadeInTime = 1.0f;
    public float logoFadeInTime = 1.0f;
    public float displayTime = 1.0f;
    public GUITexture[] logoTextures;
    public bool fadeInTexture;
    private bool waitingForMouseClick;
    public IEnumerator Start () {
        Color texColor;
        // The pixel is white, and the overlay's look comes from the GUITexture color. Alpha starts
        // at 0.
        Texture2D blackTexture = new Texture2D(1,1,TextureFormat.ARGB32,false);
        blackTexture.SetPixel(0,0,Color.white);
        blackTexture.Apply();
        
        GameObject initFade = new GameObject("Fade");
        initFade.layer = 0;
        initFade.AddComponent(typeof(GUITexture));
        // GUITexture positions are in viewport units, so (0.5, 0.5) is screen centre.
        initFade.transform.position = new Vector3(0.5f,0.5f,0f);
        initFade.guiTexture.texture = blackTexture;
        texColor = initFade.guiTexture.color;
        float iFadeAmount = 0;
        texColor.a = iFadeAmount;
        initFade.guiTexture.color = texColor;
        SetLogoAlpha(0);      // set all the alpha to zero for the logo textures

        // set up the audio listener and primary music track
        AudioListener aL = GetComponent(typeof(AudioListener)) as AudioListener;
        // Audio is set up only when both the game controller and a listener on this object exist.
        if (gameControllerScript.gc && aL) {
        	gameControllerScript.gc.AdjustVolume(gameControllerScript.audioVolume, aL);
        	gameControllerScript.gc.AdjustMusicVolume(gameControllerScript.musicVolume,0);		// now go the beginning of the music
	        gameControllerScript.gc.StartCoroutine(gameControllerScript.gc.SelectTrack(gameControllerScript.introTrack));
	        }

        LevelLoadFade.FinishedLoading(true);    // let the LevelLoadFade script know the logo scene is loaded

        // Any key or click ends the fallDelay wait early, but the fades after it still run.
        StartCoroutine(WaitForMouseClick());
        float startTime = 0;
        while (startTime < fallDelay && waitingForMouseClick) {
            startTime += Time.deltaTime;
            yield return null;
        }
        // fade logo in (if desired)
        if (fadeInTexture) {
            startTime = 0;
            while (startTime < fadeInTime) {           // fade in initial scene over fadeInTime seconds, delay x seconds after load start
                startTime += Time.deltaTime;
                float fadeAmount = Mathf.InverseLerp(0,fadeInTime,startTime);   // this linearly interpolates to full opacity, hardware renders easyEase curve
                texColor = initFade.guiTexture.color;
                // Overlay alpha is scaled by 0.5 of the eased value.
                texColor.a = 0.5f*RenteRa.EasyEase(fadeAmount);
                initFade.guiTexture.color = texColor;
                yield return null;
            }
        }

        // fade in the logo
        startTime = 0;
        while (startTime < logoFadeInTime) {           // fade in initial scene over fadeInTime seconds, delay x seconds after load start
            startTime += Time.deltaTime;
            float fadeAmount = Mathf.InverseLerp(0,logoFadeInTime,startTime);   // this linearly interpolates to full opacity, hardware renders easyEase curve
            SetLogoAlpha(fadeAmount);
            yield return null;
        }

        // After both fades, the logo holds for displayTime before the scene changes.
        yield return new WaitForSeconds(displayTime);
        NextScene();
    }
    public IEnumerator WaitForMouseClick() {
        // now wait for click input
        waitingForMouseClick = true;
        // Input.anyKeyDown also reports mouse buttons.
        while (!Input.anyKeyDown)
            yield return null;
        waitingForMouseClick = false;
    }
    public void NextScene() {
        // With no game controller, nothing is loaded.
        if (gameControllerScript.gc) {
            if (gameControllerScript.demo && gameControllerScript.gc.introSplash) gameControllerScript.gc.LoadSplashScene(true); // go to the splash screen on first run (add random - true)
            else    // default to the level select menu for arcade mode - much more complicated scene loading
                gameControllerScript.gc.NewGame();  // need to do this so I can set up audio listener for title screen first
            }
    }
    /// <summary>
    /// Every logo gets the same half-scaled eased alpha, and an empty array does nothing.
    /// </summary>
    public void SetLogoAlpha(float amount) {
        for (int i = 0; i < logoTextures.Length; i++) {
            float easeAmount = 0.5f*RenteRa.EasyEase(amount);
            Color texColor = logoTextures[i].color;
            texColor.a = easeAmount;
            logoTextures[i].color = texColor;
        }
    }
}
