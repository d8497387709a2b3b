/*
 * Click handler that turns the deck only while the parent PileView shows its deck back.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TurnDeck : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        if (transform.parent.GetComponent<PileView>().backs[PileType.Deck].activeSelf)
        {
            SingleScript<GameScript>.I.TurnDeck();
        }
    }
}
