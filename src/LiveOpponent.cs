/*
 * Network opponent that forwards the local player's events as Photon events: a win as AllKingsGot,
 * finishing as OpponentFinishedGame, and each scored card with its point total.
 */
using UnityEngine;

public class LiveOpponent : Opponent
{
    public override void FinishGame()
    {
        PhotonEventsSender.RaiseEvent(NetworkEventType.AllKingsGot, null);
    }

    protected override void PlayerFinishedGame()
    {
        PhotonEventsSender.RaiseEvent(NetworkEventType.OpponentFinishedGame, null);   
    }

    protected override void PlayerScoredCard(string card, int curPoints)
    {
        PhotonEventsSender.RaiseEvent(NetworkEventType.CardScored, new object[] {card, curPoints});
    }       
}
