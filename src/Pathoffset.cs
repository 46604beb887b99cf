/*
 * Shifts the BoxCollider center at wake time by RenteRa.DivideVectors of Pathwalk.colliderOffset
 * and the world scale: the result is added when the object is upright and subtracted when it is
 * not.
 */
using UnityEngine;

[System.Serializable]
public class Pathoffset : MonoBehaviour
  {
    public void Awake()
      {
        BoxCollider boxCollider;
        boxCollider = (BoxCollider) GetComponent(typeof(BoxCollider));
        if (boxCollider)
            {
                // A positive dot means local up points above the horizon; an exact zero, with the
                // object lying sideways, takes the subtract branch.
                if (Vector3.Dot(transform.TransformDirection(Vector3.up),Vector3.up) > 0)
                    {
                        boxCollider.center = boxCollider.center + RenteRa.DivideVectors(Pathwalk.colliderOffset,transform.lossyScale);
                    }
                else
                    {
                        boxCollider.center = boxCollider.center - RenteRa.DivideVectors(Pathwalk.colliderOffset,transform.lossyScale);
                    }
            }
      }
    
  }
