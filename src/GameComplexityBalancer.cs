/*
 * Derives a game speed multiplier from the saved history, a string in which '1' marks a win and
 * '0' a loss. It compares the current win rate to a target picked by games played, clamps the
 * ratio to title settings, then scales it by a per-country factor. curWinRate and
 * curGameSpeedModifyer hold the last computed values.
 */
using System.Linq;
using UnityEngine;


public static class GameComplexityBalancer
{
    public static float curWinRate;

    public static float curGameSpeedModifyer;

    public static float GetGameSpeedModifyer()
    {
        var history = SaveManager.GetGameHistory();

        // A trailing streak of MaxLoseInARow losses returns 1 directly, skipping the clamp and the
        // country factor and leaving both static fields unchanged.
        if (history.Length >= PlayfabTitleData.Settings.MaxLoseInARow && history.Substring(history.Length - PlayfabTitleData.Settings.MaxLoseInARow).All(c => c == '0'))
        {
            return 1;
        }
            
        // Under 10 games uses the start target, 10 to 19 the median, 20 or more the minimum.
        var targetWinRate = (history.Length < 10 ? PlayfabTitleData.Settings.StartWinRateForBalancer : (history.Length < 20 ? PlayfabTitleData.Settings.MedianWinRateForBalancer : PlayfabTitleData.Settings.MinWinRateForBalancer));
        curWinRate = GetWinRate(history);
  
        curGameSpeedModifyer = GetGameSpeedModifyer(targetWinRate, curWinRate);

        // A win rate of 0 makes target / cur infinite, which this clamp turns into
        // MaxGameSpeedModifyer.
        curGameSpeedModifyer = Mathf.Clamp(curGameSpeedModifyer, PlayfabTitleData.Settings.MinGameSpeedModifyer, PlayfabTitleData.Settings.MaxGameSpeedModifyer);

        // Country indices past the list's end reuse its last entry.
        float curCountrySpeedModify = PlayerProfile.curCountryNum < PlayfabTitleData.Settings.CountryGameSpeedModifyer_Mobile.Count ? PlayfabTitleData.Settings.CountryGameSpeedModifyer_Mobile[PlayerProfile.curCountryNum] : PlayfabTitleData.Settings.CountryGameSpeedModifyer_Mobile.Last();
                        
        curGameSpeedModifyer *= curCountrySpeedModify;

        return curGameSpeedModifyer;
    }

    static float GetGameSpeedModifyer(float target, float cur)
    {
        // E.g. target 0.5 and current 0.6 give 1.2 with MakeEasierForBalancer set, otherwise about
        // 0.83.
        return PlayfabTitleData.Settings.MakeEasierForBalancer? cur / target : target / cur;
    }

    public static float GetRolledGameSpeedModifyer(float target, float cur)
    {
        float diff = cur / target - 1;
        if (diff > 0)
        {
            float randomLooseChance = Random.Range(0, diff + 1);
        }

        return 0;
    }
    
    static float GetWinRate(string gameHistory)
    {
        if (gameHistory.Length == 0)
        {
            return 0;
        }

        // Fraction of '1' characters; e.g. "1101" gives 0.75.
        return (float)gameHistory.Count(c => c == '1') / gameHistory.Count();
    }
}
