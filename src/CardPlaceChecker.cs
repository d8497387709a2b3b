/// <summary>
/// Solitaire placement rules for the table and suit piles.
/// </summary>
public static class CardPlaceChecker
{
    public static bool CanPlaceCardOnTablePile(Card card, Pile pile)
    {
        Card last = pile.LastCard;
        if (last == null)
        {
            // An empty table pile takes only a king.
            return card.Rank == CardRank.King;
        }
        // Colours must alternate and the rank must be one lower, so a red 7 goes on a black 8.
        return last.IsRed != card.IsRed && last.Rank == card.Rank + 1;
    }

    public static bool CanPlaceCardOnSuitPile(Card card, Pile pile)
    {
        // The pile must be a PileSuit, or the cast throws.
        return card.Name == ((PileSuit)pile).NextCardName();
    }
}
