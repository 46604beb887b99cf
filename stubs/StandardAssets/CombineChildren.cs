// Stand-in for CombineChildren, the script from Unity's Standard Assets that merges the meshes of
// an object's children into one for drawing. It changes only how a thing is drawn and the game
// reads nothing back from it, so here it is an empty behaviour that mazeBrowser can add.
using UnityEngine;

[System.Serializable]
public class CombineChildren : MonoBehaviour
{
}
