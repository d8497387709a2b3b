/*
 * Drives the in-game screen's buttons and counters. It subscribes once to GameScript events in
 * InitScreen, then on each activation subscribes to PlayerProfile magic and hint count changes,
 * which DeactivateScreen removes again. ActivateScreen either resumes a game when given true, or
 * resets the panel and starts a new game from a GameSettings argument. A hint press spends a
 * profile hint only for a hint not already in prevHints, and shows a hint already paid for again
 * at no cost. prevHints is emptied whenever GameScript reports a change in hint availability, and
 * the noMoves flag sends hint presses to a popup instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Game Screen UI class
/// </summary>
public class GameScreenUI : ScreenUI
{
    [SerializeField]
    TMPro.TextMeshProUGUI autoFlyText;

    [SerializeField]
    GameObject hintButtonActiveMark;

    [SerializeField]
    GameObject hintButtonInactiveMark;

    [SerializeField]
    GameObject magicButtonActiveMark;

    [SerializeField]
    TMPro.TextMeshProUGUI hintCount;

    [SerializeField]
    TMPro.TextMeshProUGUI magicCount;

    [SerializeField]
    TMPro.TextMeshProUGUI useMagicHintText;

    [SerializeField]
    GameObject addMagicIcon;

    [SerializeField]
    GameObject newGameButton;

    /// <summary>
    /// Set by SetNoMovesHintActive; while it is true, ShowHint shows the no-moves popup and never
    /// asks GameScript for a hint.
    /// </summary>
    bool noMoves = false;

    /// <summary>
    /// Localization keys, resolved with Localization.Value when the magic hint label is filled in.
    /// </summary>
    string noMovesText = "game_screen.magic_hint_lose";
    string opponentFarAwayText = "game_screen.magic_hint";

    /// <summary>
    /// Hints paid for since the last availability change; a new hint equal to one of these is shown
    /// without spending a profile hint.
    /// </summary>
    List<HintViewModel> prevHints = new List<HintViewModel>();

    /// <summary>
    /// Assigned in InitScreen, so it stays null until this screen has been initialised.
    /// </summary>
    public static GameScreenUI runtime;
    public GameObject magicButton;
    public GameObject hintButton;
    public GameObject magnetButton;
    public GameObject undoButton;

    /// <summary>
    /// Reset to zero when ActivateScreen starts a new game, but not when it resumes one.
    /// </summary>
    public int magicCountUsed = 0;
    public int hintsCountUsed = 0;

    protected override void InitScreen()
    {
        base.InitScreen();
        // These subscriptions are made once here rather than in ActivateScreen, so the handlers
        // stay attached while the screen is inactive.
        SingleScript<GameScript>.I.hintAvailableChanged += SetHintButtonActiveMark;
        SingleScript<GameScript>.I.movesAvailabilityChanged += SetNoMovesHintActive;
        SingleScript<GameScript>.I.opponentFarAwayChanged += SetOpponentFarAwayActive;
        SingleScript<GameScript>.I.newGameAllowedAction += AllowNewGame;
        SingleScript<GameScript>.I.opponentFinishedGame += OpponentFinishedGame;
        runtime = this;
        DeactivateScreen();
    }

    public override void ActivateScreen(object param)
    {
        base.ActivateScreen(null);
        // Paired with the unsubscriptions in DeactivateScreen, so profile changes update the
        // counters only while the screen is active.
        PlayerProfile.magicCountChangedAction += MagicCountChanged;
        PlayerProfile.hintsCountChangedAction += HintCountChanged;
        // A boolean true only refreshes the magic counter and unpauses the running game; any other
        // value is cast to GameSettings when StartGame is called below.
        if (param is bool && (bool)param == true)
        {
            MagicCountChanged(PlayerProfile.Magic);
            SingleScript<GameScript>.I.UnpauseGame(false);
            return;
        }
        addMagicIcon.SetActive(false);
        newGameButton.SetActive(true);
        SetNoMovesHintActive(false);
        // The magnet setting is copied from the profile for each new game; ChangeAutoFlyToSuit
        // later flips only GameScript's value.
        SingleScript<GameScript>.I.AutoFlyToSuit = PlayerProfile.AutoFlyToSuitEnabled;
        autoFlyText.text = SingleScript<GameScript>.I.AutoFlyToSuit ? Localization.Value("game_screen.magnet_on", true) : Localization.Value("game_screen.magnet_off", true);
        MagicCountChanged(PlayerProfile.Magic);
        HintCountChanged(PlayerProfile.Hints);
        SetHintButtonActiveMark(false);
        // Counters and marks are reset before StartGame; afterwards the tutorial flags decide
        // which of the four buttons show and whether the hint counter is visible.
        SingleScript<GameScript>.I.StartGame((GameSettings)param);
        magicButton.SetActive(Tutorial.MagicIsVisible);
        hintButton.SetActive(Tutorial.HintIsVisible);
        magnetButton.SetActive(Tutorial.MagnetIsVisible);
        undoButton.SetActive(Tutorial.UndoIsVisible);
        hintCount.gameObject.SetActive(!Tutorial.IsUnlimitedHints);
        hintsCountUsed = 0;
        magicCountUsed = 0;
    }

    public override void DeactivateScreen()
    {
        base.DeactivateScreen();
        PlayerProfile.magicCountChangedAction -= MagicCountChanged;
        PlayerProfile.hintsCountChangedAction -= HintCountChanged;
    }

    /// <summary>
    /// The result is ignored; either outcome only reveals the new game button.
    /// </summary>
    public void OpponentFinishedGame(bool playerWins)
    {
        newGameButton.SetActive(true);
    }

    public void AllowNewGame()
    {
        newGameButton.SetActive(true);
    }

    public void ChangeAutoFlyToSuit()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        SingleScript<GameScript>.I.AutoFlyToSuit = !SingleScript<GameScript>.I.AutoFlyToSuit;
        autoFlyText.text = SingleScript<GameScript>.I.AutoFlyToSuit ? Localization.Value("game_screen.magnet_on", true) : Localization.Value("game_screen.magnet_off", true);
    }

    /// <summary>
    /// The add-magic icon follows the argument (shown for 0 or less, hidden for 3), while the label
    /// is read from PlayerProfile.Magic.
    /// </summary>
    public void MagicCountChanged(int newMagicCount)
    {
        if (newMagicCount <= 0)
        {
            addMagicIcon.SetActive(true);
        }
        else
        {
            addMagicIcon.SetActive(false);
        }
        magicCount.text = PlayerProfile.Magic.ToString();
    }

    /// <summary>
    /// Like MagicCountChanged, shows PlayerProfile.Hints rather than the passed value.
    /// </summary>
    public void HintCountChanged(int newHintCount)
    {
        hintCount.text = PlayerProfile.Hints.ToString();
    }

    public void ShowHint()
    {
        if (noMoves)
        {
            Popup.ShowPopup(PopupType.NoMovesHint);
            return;
        }
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        var curHint = SingleScript<GameScript>.I.GetHint();
        if (curHint == null)
        {
            return;
        }
        // Matching uses HintViewModel.Equals, so a recomputed hint equal to a paid one counts as
        // already bought.
        if (prevHints.Any(h => h.Equals(curHint)))
        {
            SingleScript<GameScript>.I.ShowHint(curHint);
        }
        else
        {
            // If no hint can be spent, the latest paid hint is shown again; with none paid, the
            // hints-ended popup appears unless the saved invite reward date parses and falls on
            // today.
            if (PlayerProfile.TryUseHint())
            {
                prevHints.Add(curHint);
                SingleScript<GameScript>.I.ShowHint(curHint, true);
                if (PlayerProfile.Hints <= 0 && prevHints.Count == 0)
                {
                    SetHintButtonActiveMark(false);
                }
            }
            else
            {
                if (prevHints.Count > 0)
                {
                    SingleScript<GameScript>.I.ShowHint(prevHints[prevHints.Count - 1]);
                }
                else
                {
                    // Compares local calendar dates; a missing or unparsable saved date falls
                    // through to the popup.
                    DateTime inviteRewardReceived, now = DateTime.Now;
                    if (DateTime.TryParse(SaveManager.GetInviteRewardReceivedDate(), out inviteRewardReceived) && inviteRewardReceived.Date == now.Date)
                    {
                        return;
                    }
                    Popup.ShowPopup(PopupType.HintsEnded);
                }
            }
        }
    }

    public void Undo()
    {
        SingleScript<GameScript>.I.TryUndo();
    }

    /// <summary>
    /// Presses are ignored while a card is being dragged.
    /// </summary>
    public void Magic()
    {
        if (DragCard.IsDragging)
            return;

        // When no magic can be spent, the game is paused and the shop screen opened, with Game
        // passed as the second screen argument.
        if (PlayerProfile.TryUseMagic())
        {
            SoundController.PlaySound(AudioClipName.cards_magic01);
            SetNoMovesHintActive(false);
            SingleScript<GameScript>.I.Magic();
        }
        else
        {
            SoundController.PlaySound(AudioClipName.cards_button_click01);
            ScreenUI.ChangeScreen(ScreenType.Shop, ScreenType.Game);
            SingleScript<GameScript>.I.PauseGame(true);
        }
    }

    /// <summary>
    /// Called with GameScript's hint availability. It also empties prevHints, so earlier paid hints
    /// must be bought again, and the inactive mark always shows the opposite of the active one.
    /// </summary>
    public void SetHintButtonActiveMark(bool isActive)
    {
        prevHints.Clear();
        hintButtonActiveMark.SetActive(isActive && (PlayerProfile.Hints > 0 || prevHints.Count > 0));
        hintButtonInactiveMark.SetActive(!hintButtonActiveMark.activeSelf);
    }

    /// <summary>
    /// With no moves, the hint and magic highlights show together and the new game button appears;
    /// turning it off hides the marks but leaves the button and label as they were.
    /// </summary>
    public void SetNoMovesHintActive(bool isActive)
    {
        noMoves = isActive;
        hintButtonInactiveMark.SetActive(!isActive);
        hintButtonActiveMark.SetActive(isActive);
        magicButtonActiveMark.SetActive(isActive);
        if (isActive)
        {
            useMagicHintText.text = Localization.Value(noMovesText, true);
            newGameButton.SetActive(true);
        }
    }

    /// <summary>
    /// Touches only the magic mark and the shared label, so the label shows whichever of the two
    /// states set it last.
    /// </summary>
    public void SetOpponentFarAwayActive(bool isActive)
    {
        magicButtonActiveMark.SetActive(isActive);
        if (isActive)
        {
            useMagicHintText.text = Localization.Value(opponentFarAwayText, true);
            newGameButton.SetActive(true);
        }
    }

    /// <summary>
    /// The end-game popup is offered only while the player has not finished.
    /// </summary>
    public void EndGame()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        if (!SingleScript<GameScript>.I.playerFinishedGame)
            Popup.ShowPopup(PopupType.EndGame);
    }

    public void ExitGame()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        Popup.ShowPopup(PopupType.ExitConfirmation, ExitConfirmationPopup.ExitType.Game);
    }

    public void Help()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        Popup.ShowPopup(PopupType.Tutorial);
    }

    /// <summary>
    /// Escape asks for exit confirmation rather than leaving directly.
    /// </summary>
    protected override void EscapeButtonPressed()
    {
        ExitGame();
    }
}
