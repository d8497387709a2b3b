/*
 * Table-style pile for the cards being dragged, which remembers their origin in SourcePile.
 */
using UnityEngine;

public class PileDrag : PileTable
{
    public Pile SourcePile { get; set; }

    public PileDrag(Transform parent) : base(parent, PileType.Drag)
    {
        //draggable pile should not be clickable
        foreach (Transform child in view.transform)
        {
            var image = child.GetComponent<UnityEngine.UI.Image>();
            if (image != null)
            {
                image.raycastTarget = false;
            }
        }
    }

    public void Reset()
    {
        RemoveCards();
        
        // The cards are only dropped from the list, and the view is passed to GameScript for
        // destruction.
        SingleScript<GameScript>.I.AddObjectsToDestroy(view.gameObject);
    }
}
