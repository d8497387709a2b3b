/*
 * Keeps a running solo score from fixed points per event, clamps it at zero and reports each new
 * value through scoreChangedAction.
 */
using System.Collections.Generic;

public class SoloScoreCalculator
{
    private int score = 0;
    public int Score
    {
        get { return score; }
    }

    private static System.Action<int> vu;

    private Dictionary<SoloScoringType, int> scoreConfig = new Dictionary<SoloScoringType, int>()
    {
        {SoloScoringType.WasteToFoundation, 15},
        {SoloScoringType.TableToFoundation, 10},
        {SoloScoringType.WasteToTable, 5},
        {SoloScoringType.FlipTable, 5},
        {SoloScoringType.RecycleWaste, -15 },
        {SoloScoringType.Every30Sec, -5 },
        {SoloScoringType.FoundationToTable, -15 },
        {SoloScoringType.Undo, -15 },
        {SoloScoringType.BaseBonusForTime, 600000}

    };

    public System.Action<int> scoreChangedAction = i => { };


    public void ChangeScore(SoloScoringType type)
    {
        if (type != SoloScoringType.BaseBonusForTime)
        {
            score += scoreConfig[type];
        }
        else
        {
            // The time bonus is 600000 divided by the game's GameTime and cast to int, so a
            // 300-second game adds 2000.
            score += (int)(scoreConfig[type]/SingleScript<GameScript>.I.GameTime);
        }
        // Penalties never take the stored score below zero, so 10 minus 15 stores 0.
        if (score < 0)
            score = 0;
        scoreChangedAction(score);
    }
}
