/*
 * Runs an alarm each time the object is enabled. The sound plays at alarmVolume while the lights
 * fade in and the object spins up, and the spin holds while a wave is starting. The sound and
 * lights then fade out together, and the object switches itself off. Only
 * sceneControllerScript.playing and startWave move it between phases.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class alarmScript : MonoBehaviour
  {
    public float fadeTime;
    public float durationTime;
    public float spinSpeed;
    public Light[] lightList;
    public AudioSource alarmAudio;
    public float alarmVolume;
    public float lightIntensity;
    
    public alarmScript()
      {
        fadeTime = 1f;
        durationTime = 1f;
        spinSpeed = 1f;
        alarmVolume = 1f;
        lightIntensity = 1f;
      }
    
    public void OnEnable()
      {
        // Lights start dark, so the fade-in begins from zero even when the object is enabled
        // again.
        SetLightIntensity(0);
        if (sceneControllerScript.mazeInfo)
            {
                alarmAudio.transform.position = sceneControllerScript.mazeInfo.startMarkerTransform.position;
            }
        alarmAudio.volume = alarmVolume;
        alarmAudio.Play();
        // The routine deactivates the object when it ends, so enabling it again replays the alarm
        // from here.
        StartCoroutine_Auto(AlarmRoutine());
      }
    
    public IEnumerator AlarmRoutine()
      {
        Transform t;
        float timeCount;
        float f = 0f;
        float a;
        t = transform;
        timeCount = 0f;
        // If play stops mid-fade, f keeps the fraction reached so far, and the fade-out below
        // starts from it.
        while ((timeCount<fadeTime) && sceneControllerScript.playing)
            {
                timeCount += Time.deltaTime;
                f = Mathf.InverseLerp(0,fadeTime,timeCount);
                a = RenteRa.EaseOut(f);
                SetLightIntensity(a * lightIntensity);
                t.Rotate(a * spinSpeed * Time.deltaTime * Vector3.up);
                yield return null;
            }
        if (sceneControllerScript.playing)
            {
                f = 1f;
                SetLightIntensity(lightIntensity);
            }
        while (sceneControllerScript.startWave && sceneControllerScript.playing)
            {
                t.Rotate(spinSpeed * Time.deltaTime * Vector3.up);
                yield return null;
            }
        if (sceneControllerScript.playing)
            {
                t.Rotate(spinSpeed * Time.deltaTime * Vector3.up);
                yield return null;
            }
        float scaleDownFraction;
        // Shifts the light fade so it starts from where the fade-in stopped. After a full fade-in
        // f is 1 and nothing is shifted. If play ended at f = 0.4, the light fraction begins at 1
        // - 0.6 = 0.4 and is clamped to 0 after 40% of fadeTime.
        scaleDownFraction = 1f - f;
        timeCount = 0f;
        while ((timeCount<fadeTime))
            {
                timeCount += Time.deltaTime;
                f = Mathf.InverseLerp(fadeTime,0,timeCount);
                // Volume uses the unshifted fraction, so the sound always fades from alarmVolume
                // over the whole fadeTime.
                alarmAudio.volume = (RenteRa.EasyEase(f) * alarmVolume);
                f -= scaleDownFraction;
                f = Mathf.Clamp(f,0,1);
                a = RenteRa.EasyEase(f);
                SetLightIntensity(a * lightIntensity);
                t.Rotate(a * spinSpeed * Time.deltaTime * Vector3.up);
                yield return null;
            }
        alarmAudio.Stop();
        gameObject.SetActiveRecursively(false);
        yield break;
      }
    
    public void SetLightIntensity(float inten)
      {
        foreach (Light a in lightList)
            {
                a.intensity = inten;
            }
      }
    
  }
