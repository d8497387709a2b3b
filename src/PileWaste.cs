/*
 * Waste pile. In three-card mode it fans its top showingCardCount cards to the right, deltaX
 * apart, and stacks the rest at the origin. AddCard widens the fan in three-card mode, and Expand
 * widens it by one and flies the top cards to their fanned spots. Collapse resets the count so
 * that the next DrawPile stacks every card.
 */
using UnityEngine;

public class PileWaste : Pile
{
    int showingCardCount = 0;
    bool addedThisTurn;
    int deltaX = 50;
    public override void AddCard(Card card)
    {
        base.AddCard(card);
        if (SingleScript<GameScript>.I.threeCard)
        {
            showingCardCount++;
        }
    }

    public PileWaste(Transform parent) : base(parent, PileType.Waste)
    {

    }

    public override void DrawPile()
    {
        for (int i = 0; i < CardsCount; i++)
        {
            var card = cards[i];

            if (card.IsDragging)
            {
                continue;
            }

            card.view.Parent = view.transform;

            if (SingleScript<GameScript>.I.threeCard && CardsCount - i <= showingCardCount)
            {
                // With 10 cards and showingCardCount 3, cards 7, 8 and 9 get x offsets 0, 50 and
                // 100, so the top card lies rightmost.
                card.SetPosition(new Vector3(( deltaX * (showingCardCount - (CardsCount - i))), 0, 0));
            }
            else
            {
                card.SetPosition(Vector3.zero);
            }
        }
    }
    // The shown cards lie down at the waste's place on its next drawing (DragCard.FlyToPos took them out of the pile for good).
    public void Collapse ()
    {
        showingCardCount = 0;
    }

    public void Expand()
    {
        showingCardCount = showingCardCount + 1;
        if (CardsCount > 2)
        for (int i = CardsCount - 1; i >= CardsCount - showingCardCount; i--)
        {
            Debug.Log("EXPANDING " + i + " card of " + CardsCount);
            cards[i].view.GetComponent<DragCard>().FlyToPos(view.transform.position + new Vector3(( deltaX * (showingCardCount - (CardsCount - i))), 0, 0), -1);
        }
    }
}
