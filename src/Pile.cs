/*
 * Models one card pile as an ordered list whose last entry is the top card, paired with a PileView
 * built from the Prefabs/Pile resource. AddCard only records the card and its pile;
 * CardVisualAdded later marks the pile for redraw on GameScript and may raise the static cardAdded
 * event. DrawPile puts the cards on the view, and subclasses override it and FreeCardPosition for
 * their own layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Pile {
    public PileView view;
    PileType type;

    protected List<Card> cards = new List<Card>();

    /// <summary>
    /// Raised from CardVisualAdded only after the game has started, never for a PileDrag, and only
    /// when a handler is attached.
    /// </summary>
    public static Action<Pile, Card> cardAdded;

    /// <summary>
    /// The position of a type in SuitTypes is the prefix PileSuit.NextCardName uses for an empty
    /// pile.
    /// </summary>
    public static PileType[] SuitTypes = new PileType[] { PileType.PileSuitDiamond, PileType.PileSuitHeart, PileType.PileSuitSpade, PileType.PileSuitClub };
    public static PileType[] TableTypes = new PileType[] { PileType.PileTable1, PileType.PileTable2, PileType.PileTable3, PileType.PileTable4, PileType.PileTable5, PileType.PileTable6, PileType.PileTable7 };

    public Pile(Transform parent, PileType type) {
        view = (UnityEngine.Object.Instantiate(Resources.Load ("Prefabs/Pile")) as GameObject).GetComponent<PileView> ();

        view.PileType = type;

        this.type = type;

        view.Parent = parent;
        view.ResetPosition ();
    }

    public virtual void AddCard (Card card) {
        cards.Add (card);
        card.CardPile = this;
    }

    public void CardVisualAdded(Card card, bool shouldFireEvent = true)
    {
        // The pile is queued for redraw even when no event fires.
        SingleScript<GameScript>.I.pilesToRedraw.Add(this);
        if (shouldFireEvent)
        {
            TryToFireEvent(card);
        }
    }

    public void AddCards (List<Card> addList) {
        addList.ForEach (AddCard);
    }
    
    void TryToFireEvent(Card card) {
        if (SingleScript<GameScript>.I.GameStarted && !(this is PileDrag) && cardAdded != null) {
            cardAdded(this, card);
        }
    }

    public Card TakeTopCard () {
        // On an empty pile the result is null and Remove(null) leaves the list as it is.
        Card result = LastCard;
        
        cards.Remove (LastCard);

        return result;
    }

    public void TakeCard (Card card) {
        cards.Remove (card);
    }

    public void RemoveCards() {
        while (cards.Count > 0) {
            cards.RemoveAt (cards.Count - 1);
        }
    }

    public void RemoveCard (Card card) {
        cards.Remove (card);
    }

    public bool HasCard (Card card) {
        return cards.Contains (card);
    }

    /// <summary>
    /// Takes the given card and every card above it, in order: with cards A, B, C, D and card B, it
    /// returns B, C, D and leaves A. When the card is absent, IndexOf gives -1 and the indexer
    /// throws.
    /// </summary>
    public List<Card> TakeCardsToEnd (Card card) {
        var resultedCards = new List<Card>();

        var ind2 = cards.Count - 1;
        var ind1 = cards.IndexOf(card);

        for (int i = ind1; i <= ind2; i++)
        {
            resultedCards.Add(cards[i]);
        }

        foreach (var removeCard in resultedCards)
        {
            cards.Remove(removeCard);
        }

        return resultedCards;
    }

    /// <summary>
    /// Returns the same range as TakeCardsToEnd without removing it; a missing card gives index -1
    /// and GetRange throws.
    /// </summary>
    public List<Card> GetCardsToEnd(Card card)
    {
        var index = cards.IndexOf(card);

        return cards.GetRange(index, cards.Count - index);
    }

    /// <summary>
    /// Returns the internal list itself, so callers who change it change the pile.
    /// </summary>
    public List<Card> Cards {
        get {
            return cards;
        }
    }

    public int CardsCount {
        get {
            return cards.Count;
        }
    }

    public int InvisibleCardsCount {
        get {
            return cards.Count (c => !c.IsVisible);
        }
    }

    public int VisibleCardsCount {
        get {
            return cards.Count (c => c.IsVisible);
        }
    }

    public Card FirstCard {
        get {
            if (cards.Count == 0) {
                return null;
            } else {
                return cards [0];
            }
        }
    }

    public Card LastCard {
        get {
            if (cards.Count == 0) {
                return null;
            } else {
                return cards [cards.Count - 1];
            }
        }
    }

    /// <summary>
    /// Top card that is not being dragged, searched from the top down; null when every card is
    /// dragging.
    /// </summary>
    public Card LastCardVisual {
        get {
            for (int i = cards.Count - 1; i >= 0; i--) {
                if (!cards [i].IsDragging) {
                    return cards [i];
                }
            }
            return null;
        }
    }

    public Card LastVisibleCard {
        get {
            return cards.LastOrDefault(c => c.IsVisible);
        }
    }

    public Card FirstVisibleCard {
        get {
            return cards.FirstOrDefault(c => c.IsVisible);
        }
    }

    public List<Card> GetCardList () {
        return cards;
    }

    public void Clear () {
        cards.Clear ();
    }

    public virtual void DrawPile () {
        foreach (var card in cards) {
            // Dragged cards are left where the drag put them, except in the drag pile, which draws
            // them.
            if (card.IsDragging && type != PileType.Drag) {
                continue;
            }
            card.view.Parent = view.transform;
            card.SetOnTop ();
            card.SetPosition (Vector3.zero);
        }
    }

    public virtual Vector3 FreeCardPosition () {
        return view.transform.position;
    }

    public PileType Type => type;
}
