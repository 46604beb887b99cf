/*
 * Holds the sphere, fragment renderers, fragment transforms and per-fragment speed factors.
 */
using UnityEngine;

[System.Serializable]
public class echoParts : MonoBehaviour {

public Transform sphere;
public Renderer[] partsRendererList;
public Transform[] partsList;
public float[] partsDirectionList;
}
