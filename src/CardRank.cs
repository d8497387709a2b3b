/// <summary>
/// Card ranks from Ace = 1 to King = 13; card names and the ±1 rank checks use these numbers.
/// </summary>
public enum CardRank
{
    Ace = 1,
    Two,
    Three,
    Four,
    Five,
    Six,
    Seven,
    Eight,
    Nine,
    Ten,
    Jack,
    Queen,
    King
}
