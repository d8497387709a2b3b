/*
 * Replays a recorded game against the player. The constructor builds a new Move from each recorded
 * move for gameMoves, divides their times by a speed factor, and keeps the recorded moves in
 * realMoves. The base Update scores the scaled list into curPoints, while this Update scores the
 * unscaled list into realPoints. When the scaled moves run out, the game finishes; ForceFinishGame
 * ends it early only if it has not finished.
 */
using System.Collections.Generic;
using UnityEngine;

public class WrittenGameOpponent : ComputerOpponent
{
    float realPoints;

    float speedModifyer = 1;

    List<Move> realMoves = new List<Move>();
    public string GameHash { get; private set; }

    public WrittenGameOpponent(List<Move> moves, string hash, float baseSpeedModifyer = 1)
    {
        GameHash = hash;
        
        moves.ForEach(m => gameMoves.Add(new Move(m)));
        realMoves.AddRange(moves);

        ModifyMoves(baseSpeedModifyer);

        finished = false;
        // A win needs allKings, which holds only for a full recording of 52 moves.
        allKings = gameMoves.Count == 52;
    }

    public override void Update(float time)
    {
        base.Update(time);
        
        var toDeleteRealList = new List<Move>();
        realMoves.ForEach(
            m =>
            {
                if (time >= m.time)
                {
                    toDeleteRealList.Add(m);
                    realPoints++;
                    if (!SingleScript<GameScript>.I.PlayerScoredCard(m.card))
                    {
                        realPoints++;
                    }                    
                }
            }
        );

        toDeleteRealList.ForEach(m => realMoves.Remove(m));
    }

    void ModifyMoves(float baseSpeedModifyer)
    {
        // A complexity factor of 2 and a base of 1.5 give 3, so a move at 30 s replays at 10 s.
        speedModifyer = GameComplexityBalancer.GetGameSpeedModifyer() * baseSpeedModifyer;

        gameMoves.ForEach(m => m.time /= speedModifyer);
    }

    public bool CheckLooseWithoutModifier(int playerPoints)
    {
        // True when the player's points reach realPoints plus curPoints.
        return realPoints + curPoints <= playerPoints;
    }

    protected override void MovesEndedAction()
    {
        FinishGame();
    }

    public void ForceFinishGame()
    {
        if (!finished)
        {
            FinishGame();
        }
    }
}
