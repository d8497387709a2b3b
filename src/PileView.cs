/*
 * Shows the back graphic for a pile's type and reparents the view under a new transform.
 */
using System;
using UnityEngine;

public class PileView : MonoBehaviour
{
    [Serializable] public class PileBacks : SerializableDictionary<PileType, GameObject> {}

    public PileBacks backs;

    PileType pileType;

    public PileType PileType
    {
        get { return pileType; }
        set
        {
            pileType = value;
            // Every back except the one keyed by the new type is hidden; a type with no entry
            // hides them all.
            foreach (PileType key in backs.Keys)
            {
                backs[key].SetActive(key == value);
            }
        }
    }

    public Transform Parent
    {
        set
        {
            transform.SetParent(value);
            // SetParent keeps world scale by default, so the scale is reset to one to match the
            // new parent.
            transform.localScale = Vector3.one;
        }
    }

    public void ResetPosition()
    {
        transform.localPosition = Vector3.zero;
    }
}
