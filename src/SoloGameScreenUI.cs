/*
 * Drives the solo game screen: activating it starts a solo game, and the new-game and restart
 * buttons play a click, then either pass the matching game action to an ad or run it directly. A
 * press counter kept on this screen decides when an ad is shown instead.
 */
using System;
using UnityEngine;


public class SoloGameScreenUI : ScreenUI
{
    private int restartCount = 0;

    protected override void InitScreen()
    {
        base.InitScreen();
        ActivateScreen(null);
    }

    public override void ActivateScreen(object param)
    {
        base.ActivateScreen(null);
        SingleScript<GameScript>.I.StartSoloGame(true);
    }

    public void Undo()
    {
        SingleScript<GameScript>.I.TryUndo();
    }

    public void NewGame()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        if (TryShowAd(SingleScript<GameScript>.I.StartNewSoloGame))
            return;
        SingleScript<GameScript>.I.StartNewSoloGame();
    }

    public void RestartGame()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        if (TryShowAd(SingleScript<GameScript>.I.RestartSoloGame))
            return;
        SingleScript<GameScript>.I.RestartSoloGame();
    }

    /// <summary>
    /// Each call counts one press. Every ninth press shows a non-skippable video, and other
    /// multiples of three show an interstitial. The ad is given the action to run, and the method
    /// returns true so the caller skips its direct call. For example, press 6 gives an
    /// interstitial, 9 a video and 7 nothing.
    /// </summary>
    public bool TryShowAd(Action shownAction)
    {
        restartCount++;
        Debug.Log(restartCount % 9 + "  " + restartCount % 3);
        if (restartCount % 9 == 0)
        {
            AppodealController.I.DisplaNonSkippableVideo(shownAction);
            return true;
        }

        if (restartCount % 3 == 0)
        {
            AppodealController.I.DisplayInterstitial(shownAction);
            return true;
        }

        return false;
    }

    protected override void EscapeButtonPressed()
    {
        Application.Quit();
    }

    public void OpenSettings()
    {
        Popup.ShowPopup(PopupType.SoloSettingsPopup, null);
    }
}
