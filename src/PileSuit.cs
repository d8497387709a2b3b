/*
 * Suit pile that works out the name of the next card it accepts.
 */
using System.Linq;

public class PileSuit : Pile
{
    public PileSuit(UnityEngine.Transform parent, PileType type) : base(parent, type) { }

    public string NextCardName()
    {
        if (CardsCount == 0)
        {
            return SuitTypes.ToList().IndexOf(Type) + "_1";
        }
        // Names have the form prefix_number, so a top card named 2_5 gives 2_6.
        var splitted = LastCard.Name.Split('_');
        var curValue = int.Parse(splitted[1]) + 1;
        return splitted[0] + "_" + curValue;
    }
}
