/*
 * Describes how a hint is shown: the names of the moved cards, the start and end points of the
 * move, and the target pile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HintViewModel {
    public List<string> cardNames;

    public Pile targetPile;

    public Vector2 startPoint;
    public Vector2 endPoint;

    public HintViewModel(List<string> cardNames, Vector2 startPoint, Vector2 endPoint, Pile targetPile)
    {
        this.cardNames = cardNames;
        this.startPoint = startPoint;
        this.endPoint = endPoint;

        this.targetPile = targetPile;
    }

    public bool Equals(HintViewModel hint)
    {
        // Card names must match in order along with both points; targetPile is not compared.
        return cardNames.SequenceEqual(hint.cardNames) && startPoint.Equals(hint.startPoint) && endPoint.Equals(hint.endPoint);
    }
}
