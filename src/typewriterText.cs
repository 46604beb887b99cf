/*
 * Drives five paired info text fields, fading the old text out and the new text in when wave,
 * tower or general info is shown. Each Display method resizes the title and then starts one
 * DisplayInfo coroutine for each field index from 0 to 4, so the field and material arrays need at
 * least five entries. A counter for each field lets a newer transition cut short an older one that
 * is still fading. UpdateGeneralLogo switches the logo's script, renderer and lights. Once a call
 * turns them on, later calls that frame are ignored until Update clears the flag.
 */
using System;
using System.Collections;
using UnityEngine;

[System.Serializable]
public class typewriterText : MonoBehaviour {
    public float fadeTime = 0.25F;
    public GUIText[] fieldIn;
    public GUIText[] fieldOut;
    public Material[] fieldInMaterial;
    public Material[] fieldOutMaterial;
    public rotateAroundY logoControl;
    public Renderer logoRenderer;
    public Light[] logoLights;
    public Transform nameTransformIn;
    public Transform nameTransformOut;
    public static int maxNameLength = 15;
    public Color towerColor;
    public Color bastoidColor;
    public Color genTitleColor;
    public Color genTextColor;
    public Color genDescColor;
    private int[] displayInfoIndex;
    private bool updateStatus;
    private float charWidth;
    public static typewriterText tt;

    public void Awake () {
        tt = this;
        updateStatus = false;
        displayInfoIndex = new int[5];
        for (int i = 0; i < 5; i++){
            displayInfoIndex[i] = 0;
        }
        // Width lost per extra title character: 0.5/15, about 0.033.
        charWidth = 0.5F/maxNameLength;
    }

    public void DisplayWaveInfo(string eName, string eHP, string eCredit, string eSpeed, string description) {
        this.AdjustTitleSize(eName.Length);
        StartCoroutine(DisplayInfo(0, eName, Color.white));
        StartCoroutine(DisplayInfo(1, "HP: " + eHP, bastoidColor));
        StartCoroutine(DisplayInfo(2, "Value: " + currencyScript.currSymbol + eCredit, bastoidColor));
        StartCoroutine(DisplayInfo(3, "Speed: " + eSpeed, bastoidColor));
        StartCoroutine(DisplayInfo(4, description, Color.white));
    }

    public void DisplayTowerInfo(string tName, string tCost, string tDamage, string tSpeed, string description) {
        this.AdjustTitleSize(tName.Length);
        StartCoroutine(DisplayInfo(0, tName, Color.white));
        StartCoroutine(DisplayInfo(1, "Cost: " + currencyScript.currSymbol + tCost, towerColor));
        StartCoroutine(DisplayInfo(2, "Damage: " + tDamage, towerColor));
        StartCoroutine(DisplayInfo(3, "Rate: " + tSpeed, towerColor));
        StartCoroutine(DisplayInfo(4, description, Color.white));
    }

    public void DisplayGeneralInfo(string title, string damage, string description) {
        // Passing 0 restores the full title width of 1.
        this.AdjustTitleSize(0);
        StartCoroutine(DisplayInfo(0, title, genTitleColor));
        StartCoroutine(DisplayInfo(1, string.Empty, Color.white));
        StartCoroutine(DisplayInfo(2, damage, genTextColor));
        StartCoroutine(DisplayInfo(3, string.Empty, Color.white));
        StartCoroutine(DisplayInfo(4, description, genDescColor));
    }

    public void Update () {
        updateStatus = false;
    }

    public void UpdateGeneralLogo(bool state) {
        if (!updateStatus) {
            updateStatus = state;
            logoControl.enabled = state;
            logoRenderer.enabled = state;
            foreach (Light ll in logoLights) {
                ll.enabled = state;
            }
        }
    }

    public void AdjustTitleSize(int numChar) {
        // The outgoing title keeps the width of the text it showed.
        float knob = nameTransformIn.localScale.x;
        Vector3 scaleVectorOut = nameTransformOut.localScale;
        scaleVectorOut.x = knob;
        nameTransformOut.localScale = scaleVectorOut;
        
        // Titles up to maxNameLength keep a scale of 1. A 21-character title is 6 over, giving 1 -
        // 6*0.033 = 0.8.
        float scaleX = 1 - Mathf.Max(0, numChar - maxNameLength)*charWidth;
        Vector3 scaleVector = nameTransformIn.localScale;
        scaleVector.x = scaleX;
        nameTransformIn.localScale = scaleVector;        
    }

    public IEnumerator DisplayInfo(int n, string fieldText, Color fieldColor) {
        // Plays a transition to change an info field of index n.
        if (fieldIn[n].text != fieldText) {
            // Bumping the counter makes any earlier fade on this field leave its loop on its next
            // frame.
            displayInfoIndex[n] += 1;
            int currentIndex = displayInfoIndex[n];
            fieldOut[n].text = fieldIn[n].text;
            fieldIn[n].text = fieldText;
            // The outgoing field fades from the incoming field's alpha at this moment, so an
            // interrupted fade carries on from where it was.
            float colorAlpha = fieldInMaterial[n].color.a;
            Color colorOut = fieldOutMaterial[n].color;
            float elapsedTime = 0.0F;
            Color intColor;
            while ((elapsedTime < fadeTime) && (currentIndex == displayInfoIndex[n])) {
                // elapsedTime runs with realtime when gamePlay is running slowly
                elapsedTime += gameControllerScript.realTimeDelta;
                // With fadeTime 0.25 and 0.1 elapsed, the intensity is 0.4: the new text is at 40%
                // alpha and the old text at 60% of its starting alpha.
                float colorIntensity = Mathf.InverseLerp(0, fadeTime, elapsedTime);
                intColor = Color.Lerp(colorOut, fieldColor, colorIntensity);
                intColor.a = colorIntensity;
                fieldInMaterial[n].color = intColor;
                intColor.a = colorAlpha*(1 - colorIntensity);
                fieldOutMaterial[n].color = intColor;
                yield return null;
            }
        }
        yield break;
    }
}
