/// <summary>
/// Four card suits, numbered 0 to 3 in declared order.
/// </summary>
public enum Suit
{
    Diamond = 0,
    Heart = 1,
    Spade = 2,
    Club = 3
}
