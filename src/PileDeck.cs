/*
 * Deck pile that shuffles its cards in place by random swaps.
 */
using UnityEngine;

public class PileDeck : Pile
{
    public PileDeck(Transform parent) : base(parent, PileType.Deck)
    {
        
    }
    
    public void Shuffle () {
        for (int i = 0; i < 100; i++) {
            // Integer Random.Range excludes its maximum, so each index stays below Count.
            int index = Random.Range (0, cards.Count);
            int index2 = Random.Range (0, cards.Count);
            var tmp = cards[index];
            cards[index] = cards[index2];
            cards[index2] = tmp;
        }
    }
}
