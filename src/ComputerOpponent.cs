/*
 * Simulates an opponent from a list of timed moves. Each Update scores every move whose time has
 * passed, adds to curPoints and broadcasts a card-scored event through PhotonEventsReceiver. While
 * the list is empty, MovesEndedAction runs, which subclasses may override. FinishGame reports a
 * win only when allKings is set and no moves remain, otherwise a loss, and then sets finished so
 * later updates return at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ComputerOpponent : Opponent
{
    const int OnCardScored = 1;
    const int OnGameLost = 2;
    const int OnGameWon = 3;

    protected int curPoints;

    protected bool finished;
    protected bool allKings;

    protected List<Move> gameMoves = new List<Move>();

    public override void Update(float time)
    {
        if (finished)
        {
            return;
        }
        // Matches are removed after the walk, because changing gameMoves while List.ForEach walks
        // it would throw.
        var toDeleteList = new List<Move>();
        gameMoves.ForEach(
            m =>
            {
                if (time >= m.time)
                {
                    toDeleteList.Add(m);
                    // A move earns one point, or two when PlayerScoredCard returns false for that
                    // card.
                    curPoints++;
                    if (!SingleScript<GameScript>.I.PlayerScoredCard(m.card))
                    {
                        curPoints++;
                    }
                    PhotonEventsReceiver.OnEvent(OnCardScored, new object[] {m.card, curPoints}, 0);
                }
            }
        );

        toDeleteList.ForEach(m => gameMoves.Remove(m));

        // This runs on every Update while the list stays empty, until finished is set.
        if (gameMoves.Count == 0)
        {
            MovesEndedAction();
        }
    }

    public override void FinishGame()
    {
        if (allKings && gameMoves.Count <= 0)
        {
            PhotonEventsReceiver.OnEvent(OnGameWon, null, 0);
        }
        else
        {
            PhotonEventsReceiver.OnEvent(OnGameLost, null, 0);
        }
        finished = true;
    }

    protected virtual void MovesEndedAction()
    {

    }
}
