/*
 * A playing card: its suit, rank, current and previous pile, and the scene view that it creates
 * from a prefab and links back to itself through DragCard.
 */
using UnityEngine;

public class Card
{
    public CardView view;

    Pile cardPile;

    public Suit CardSuit { get; private set; }
    public CardRank Rank { get; private set; }
    public Pile PrevPile { get; private set; }
    public bool IsDragging { get; set; }

    /// <summary>
    /// Built from the enum numbers, so a Ten gives "&lt;suit number&gt;_10"; the host commands and
    /// suit piles match cards by this string.
    /// </summary>
    public string Name => (int)CardSuit + "_" + (int)Rank;

    public bool IsVisible => view.IsVisible();

    public bool IsRed => CardSuit == Suit.Diamond || CardSuit == Suit.Heart;

    public Card(Suit suit, CardRank rank)
    {
        CardSuit = suit;
        Rank = rank;
        // Needs a Card prefab under Resources/Prefabs that carries both CardView and DragCard.
        view = (Object.Instantiate(Resources.Load("Prefabs/Card")) as GameObject).GetComponent<CardView>();
        view.SetCardName(Name);
        view.GetComponent<DragCard>().CardScript = this;
    }

    public Pile CardPile
    {
        get { return cardPile; }
        set
        {
            // A move into or out of a PileDrag leaves PrevPile alone, so after a drag it still
            // names the pile the card came from.
            if (cardPile != null && !(cardPile is PileDrag))
            {
                PrevPile = cardPile;
            }
            cardPile = value;
        }
    }

    public void Flip()
    {
        view.Flip();
    }

    public void SetDeck(DeckSpritesProvider deck)
    {
        view.SetCurDeck(deck);
    }

    public void SetOnTop()
    {
        view.SetOnTop();
    }

    public void SetPosition(Vector3 position)
    {
        view.SetPosition(position);
    }
}
