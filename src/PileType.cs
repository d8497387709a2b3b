public enum PileType
{
    Deck = 0,
    // the deck under the name DragCard uses for it: its cards are face down, a tap draws, it is never dragged
    Solitaire_Bottom = Deck,
    Waste = 1,
    PileTable1 = 2,
    PileTable2,
    PileTable3,
    PileTable4,
    PileTable5,
    PileTable6,
    PileTable7,
    PileSuitDiamond,
    PileSuitHeart,
    PileSuitSpade,
    PileSuitClub,
    Drag
}
