// Stands in for the game's Appodeal ads controller: the Appodeal SDK can't be had here, so an ad "shows" at once
// (the callback is posted to the next frame as if it had been watched) and what was shown is kept in Shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AppodealController : SSingleton<AppodealController>
{
    public readonly List<string> Shown = new List<string>();

    public void DisplayInterstitial(Action shownAction)
    {
        Display("interstitial", shownAction);
    }

    public void DisplaNonSkippableVideo(Action shownAction)
    {
        Display("non_skippable_video", shownAction);
    }

    void Display(string adType, Action shownAction)
    {
        Shown.Add(adType);
        EngineLoop.Post(shownAction);
    }
}
