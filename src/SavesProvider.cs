/*
 * Abstract recording base whose hooks for setting the deck, saving timed moves, noting magic use
 * and saving the game are all empty virtual defaults.
 */
using System;

[Serializable]
public abstract class SavesProvider
{
    public virtual void SetDeck(string[] deck)
    {

    }

    public virtual void SaveMove(string cardName, float timeSinceStartup)
    {

    }

    public virtual void MagicUsed()
    {
        
    }

    public virtual void SaveGame()
    {

    }
}
