/*
 * Serializable record of one undoable step: card, pile, and flags for a flipped pile or deck turn.
 */
using System;

[Serializable]
public class UndoModel
{
    public Card card;

    public Pile pile;

    public bool pileFlipped;

    public bool isTurnDeck;

    public UndoModel(Card card, Pile pile, bool pileFlipped, bool isTurnDeck)
    {
        this.card = card;
        this.pile = pile;
        this.pileFlipped = pileFlipped;
        this.isTurnDeck = isTurnDeck;
    }
}
