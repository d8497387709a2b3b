/*
 * Tableau pile that fans its cards downward. DrawPile places each card that is not being dragged
 * below the previous one, and FreeCardPosition predicts where the next card would land using the
 * same spacing.
 */
using UnityEngine;

public class PileTable : Pile
{
    public PileTable(Transform parent, PileType type) : base(parent, type) { }
    
    public override void DrawPile() {
        var tmpVector = Vector3.zero;

        bool first = false;

        foreach (Card card in cards) {
            if (card.IsDragging) {
                continue;
            }
            card.view.Parent = view.transform;
            card.SetOnTop();
            card.SetPosition(new Vector3(tmpVector.x, tmpVector.y, tmpVector.z));

            // Spacing applies to the following card: hiddenDeltaY after a hidden card,
            // firstShownDeltaY after the first visible card, and shownDeltaY after later visible
            // cards.
            if (card.IsVisible) {
                float deltaY = (GameView.shownDeltaY);

                if (first == false) {
                    first = true;

                    deltaY = (GameView.firstShownDeltaY);
                }

                tmpVector.y -= deltaY;

            } else {
                tmpVector.y -= (GameView.hiddenDeltaY);
            }
        }
    }

    public override Vector3 FreeCardPosition()
    {
        var curCard = LastCardVisual;
            
        if (curCard == null)
        {
            return view.transform.position;
        }

        var delta = GameView.hiddenDeltaY;

        if (curCard.IsVisible)
        {
            if (VisibleCardsCount == 1)
            {
                delta = GameView.firstShownDeltaY;
            }
            else
            {
                delta = GameView.shownDeltaY;
            }
        }

        // The step is multiplied by the card's world scale, because transform.position is in world
        // space.
        return (curCard.view.transform.position - (new Vector3(0, delta * curCard.view.transform.lossyScale.y, 0)));
    }
}
