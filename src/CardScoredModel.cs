/*
 * Serializable pair of a card name and its points.
 */
using System;

[Serializable]
public class CardScoredModel
{
    public string cardName;
    public int points;
}
