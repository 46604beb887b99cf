/*
 * Rotates this object every frame so it faces the assigned target.
 */
using UnityEngine;

[System.Serializable]
public class lookAtScript : MonoBehaviour {
 
public Transform target;
 
private Transform thisTransform;
 
public void Start() {
 
thisTransform = transform;
 
}
public void Update() {
 
 
 
thisTransform.LookAt(target);
 
}
}
