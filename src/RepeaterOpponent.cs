/*
 * Queues each card the player scores as its own move, 0 to 5 seconds after its last queued move or
 * the current game time.
 */
using System.Linq;
using UnityEngine;

public class RepeaterOpponent : ComputerOpponent
{
    public RepeaterOpponent()
    {
        allKings = false;
    }

    protected override void PlayerScoredCard(string card, int curPoints)
    {
        var move = new Move();
        move.card = card;
        move.time = (gameMoves.Count == 0? SingleScript<GameScript>.I.GameTime : gameMoves.Last().time) + Random.Range(0f, 5f);
        gameMoves.Add(move);
    }
}
