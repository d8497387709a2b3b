/*
 * Serializable count of free tournament unlocks.
 */
using System;

[Serializable]
public class MLabFreeTournamentModel
{
    public int freeTournamentUnlocks;

    public MLabFreeTournamentModel(int freeTournamentUnlocks)
    {
        this.freeTournamentUnlocks = freeTournamentUnlocks;
    }
}
