/// <summary>
/// Pairs a card with a target pile to form one hint.
/// </summary>
public class HintModel
{
    public Card card;
    public Pile pile;

    public HintModel(Card card, Pile pile)
    {
        this.card = card;
        this.pile = pile;
    }
}
