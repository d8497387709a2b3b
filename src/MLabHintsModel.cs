/*
 * Serializable count of the player's hints.
 */
using System;

[Serializable]
public class MLabHintsModel
{
    public int hintsCount;

    public MLabHintsModel(int hintsCount)
    {
        this.hintsCount = hintsCount;
    }
}
