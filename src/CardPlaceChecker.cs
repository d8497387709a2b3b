public static class CardPlaceChecker
{
    public static bool CanPlaceCardOnTablePile(Card card, Pile pile)
    {
        Card last = pile.LastCard;
        if (last == null)
        {
            return card.Rang == CardRank.King;
        }
        return last.IsRed != card.IsRed && last.Rang == card.Rang + 1;
    }

    public static bool CanPlaceCardOnSuitPile(Card card, Pile pile)
    {
        return card.Name == ((PileSuit)pile).NextCardName();
    }
}
