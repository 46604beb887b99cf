/*
 * Spawns a numberX by numberY by numberZ grid of cube copies around this object on start. Each
 * copy is jittered, randomly rotated and given a random spin, and the cube prefab needs a
 * Rigidbody for that spin.
 */
using UnityEngine;

[System.Serializable]
public class createArrayOfObjects : MonoBehaviour
  {
    public GameObject cube;
    public float spacing;
    public int numberX;
    public int numberY;
    public int numberZ;
    public float relRandomSpacing;
    public float angularVelRange;
    
    public createArrayOfObjects()
      {
        spacing = 1f;
        numberX = 4;
        numberY = 4;
        numberZ = 4;
        relRandomSpacing = 0.1f;
        angularVelRange = 1f;
      }
    
    public void Start()
      {
        Vector3 pos;
        pos = new Vector3();
        Transform t;
        t = transform;
        for (int i=0; i < numberX; i++) for (int j=0; j < numberZ; j++) for (int k=0; k < numberY; k++)
            {
                // The division is on integers: with 4 per axis, (4-1)/2 is 1, so indices 0 to 3
                // give offsets of -1 to 2 spacings. j drives z and k drives y.
                pos = spacing * new Vector3(i - (numberX-1)/2,k - (numberY-1)/2,j - (numberZ-1)/2);
                pos += relRandomSpacing * Random.insideUnitSphere;
                // Turns the local offset by the object's rotation, without its scale, before
                // moving it to the object's position.
                pos = t.TransformDirection(pos);
                pos += t.position;
                GameObject cuby;
                cuby = (GameObject) Object.Instantiate(cube,pos,Random.rotation);
                Rigidbody cubyBody;
                cubyBody = (Rigidbody) cuby.GetComponent(typeof(Rigidbody));
                cubyBody.angularVelocity = angularVelRange * Random.insideUnitSphere;
            }
      }
    
  }
