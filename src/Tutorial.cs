/*
 * Runs a first-run tutorial as a chain of steps whose current step is stored through SaveManager,
 * so every CurState read goes to saved data and every write logs an analytics event before saving.
 * Each step method checks the current step, shows a popup and advances the step only in that
 * popup's close callback, so progress waits until the player dismisses it. Feature flags compare
 * step values numerically, which relies on the enum's ascending order. The static highlight lists
 * are shared between steps: a step records objects with their parent and sibling index, and its
 * close callback puts each one back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Tutorial : SSingleton<Tutorial>
{
    /// <summary>
    /// Values are spaced by ten and compared with &lt; and &gt;, so a new step must take a number
    /// that places it correctly. WorldTourStars and FinalDone sit above Done, so IsPassed is also
    /// true for them.
    /// </summary>
    public enum State
    {
        BaseRules = 0,
        Aces = 10,
        Hints = 20,
        Tournament = 30,
        Magic = 40,
        Undo = 50,
        Magnet = 60,
        StarterPack = 70,
        MagicContest = 80,
        Levels = 90,
        Done = 100,
        WorldTourStars = 110,
        FinalDone = 120
    }

    /// <summary>
    /// Semicolon-separated card tokens, one per card, that fix the order of the first game's deal;
    /// ProvideFirstDeck splits them into an array.
    /// </summary>
    const string firstGameDeck = "2_8;1_3;2_5;1_12;3_5;3_11;2_10;3_7;3_10;2_11;2_1;1_5;0_2;0_12;2_3;1_7;3_3;3_8;2_7;0_7;1_2;0_6;0_13;0_10;2_2;3_2;3_6;2_4;3_9;1_9;3_12;2_13;1_13;1_6;1_8;2_6;0_11;3_1;3_13;2_12;0_4;1_11;2_9;0_1;1_4;0_9;1_1;0_8;1_10;0_5;3_4;0_3";

    /// <summary>
    /// Set only when the Aces popup closes; it is static and not saved, so after a restart
    /// CanUseMagnet depends on CurState alone.
    /// </summary>
    static bool forceCanUseMagnet = false;

    #region Public propeties

    public static bool CanUseMagnet
    {
        get
        {
            // False only during BaseRules and Aces, unless the Aces step has already closed in
            // this session.
            return CurState > State.Aces || forceCanUseMagnet;
        }
    }

    public static bool MagnetIsVisible
    {
        get
        {
            // Strict > means a feature shows only after its own step has passed, e.g. at Magnet
            // (60) this is false and at StarterPack (70) it is true.
            return CurState > State.Magnet;
        }
    }

    public static bool HintIsVisible
    {
        get
        {
            return CurState > State.Hints;
        }
    }

    public static bool MagicIsVisible
    {
        get
        {
            return CurState > State.Magic;
        }
    }

    public static bool UndoIsVisible
    {
        get
        {
            return CurState > State.Undo;
        }
    }

    public static bool CanStartTournament
    {
        get
        {
            // Uses >= unlike the visibility flags, so tournaments open as soon as the Tournament
            // step begins.
            return CurState >= State.Tournament;
        }
    }

    public static State CurState
    {
        get
        {
            return SaveManager.GetTutorialState();
        }
        set
        {
            // Logs on every assignment, including HighlightAces moving Hints back to Aces;
            // TutorialFinished is logged only for Done, not for the later steps.
            AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.TutorialStageEntered, new Dictionary<string, object>() { { "StageName", value.ToString() } });
            if (value == State.Done)
                AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.TutorialFinished, null);
            SaveManager.SetTutorialState(value);
        }
    }

    public static bool IsPassed
    {
        get
        {
            return CurState >= State.Done;
        }
    }
    #endregion

    #region Popup showers

    #region 0 Base rules

    public static bool TryShowBaseRules(System.Action callback)
    {
        // Any other step returns false with no popup and no callback; otherwise the callback runs
        // only after the popup closes and the step is Aces.
        if (CurState == State.BaseRules)
        {
            System.Action closeAction = () =>
            {
                CurState = State.Aces;
                if (callback != null) callback();
            };
            Popup.ShowPopup(PopupType.Tutorial, closeAction);
            return true;
        }
        else
            return false;
    }
    #endregion

    #region 1 ACE

    public static bool IsUnlimitedHints
    {
        get
        {
            // Hints stay unlimited for every step before Done, including the whole of the feature
            // steps.
            return CurState < State.Done;
        }
    }

    /// <summary>
    /// These three lists are parallel: entry i of each describes the same object.
    /// </summary>
    public static List<GameObject> objectsToHighlight;

    public static List<Transform> objectsToHighlightParents;

    public static List<int> objectsToHighlightSiblingIndices;

    public static string[] ProvideFirstDeck()
    {
        return firstGameDeck.Split(';');
    }

    public static void HighlightAces(Dictionary<PileType, Pile> piles)
    {
        // A session that ended on the Hints step, before its popup closed, falls back to Aces so
        // the ace highlight runs again.
        if (CurState == State.Hints)
            CurState = State.Aces;
        if (CurState != State.Aces)
            return;
        // Automatic moves to the suit piles stay off while the popup is up and are restored in
        // closeAction.
        SingleScript<GameScript>.I.AutoFlyToSuit = false;
        objectsToHighlight = new List<GameObject>();
        objectsToHighlightParents = new List<Transform>();
        objectsToHighlightSiblingIndices = new List<int>();
        var pilesToSearch = new List<Pile>();
        pilesToSearch.Add(piles[PileType.PileTable1]);
        pilesToSearch.Add(piles[PileType.PileTable2]);
        pilesToSearch.Add(piles[PileType.PileTable3]);
        pilesToSearch.Add(piles[PileType.PileTable4]);
        pilesToSearch.Add(piles[PileType.PileTable5]);
        pilesToSearch.Add(piles[PileType.PileTable6]);
        pilesToSearch.Add(piles[PileType.PileTable7]);
        pilesToSearch.Add(piles[PileType.Deck]);
        Card heartAce = null;
        Card clubAce = null;
        // Scans the seven table piles and the deck, keeping the first heart ace and first club ace
        // found.
        foreach (var curPile in pilesToSearch)
        {
            if (heartAce == null)
                heartAce = curPile.Cards.FirstOrDefault(a => a.CardSuit == Suit.Heart && a.Rank == CardRank.Ace);
            if (clubAce == null)
                clubAce = curPile.Cards.FirstOrDefault(a => a.CardSuit == Suit.Club && a.Rank == CardRank.Ace);
        }
        objectsToHighlight.Add(heartAce.view.gameObject);
        objectsToHighlightParents.Add(heartAce.view.transform.parent);
        objectsToHighlightSiblingIndices.Add(heartAce.view.transform.GetSiblingIndex());
        objectsToHighlight.Add(clubAce.view.gameObject);
        objectsToHighlightParents.Add(clubAce.view.transform.parent);
        objectsToHighlightSiblingIndices.Add(clubAce.view.transform.GetSiblingIndex());
        objectsToHighlight.Add(piles[PileType.PileSuitHeart].view.gameObject);
        objectsToHighlightParents.Add(piles[PileType.PileSuitHeart].view.transform.parent);
        objectsToHighlightSiblingIndices.Add(piles[PileType.PileSuitHeart].view.transform.GetSiblingIndex());
        objectsToHighlight.Add(piles[PileType.PileSuitClub].view.gameObject);
        objectsToHighlightParents.Add(piles[PileType.PileSuitClub].view.transform.parent);
        objectsToHighlightSiblingIndices.Add(piles[PileType.PileSuitClub].view.transform.GetSiblingIndex());
        // The game is paused for the popup and unpaused in closeAction.
        SingleScript<GameScript>.I.PauseGame(false);
        System.Action closeAction = () =>
        {
            // Restores each object to the parent and sibling index recorded at the same index.
            for (int i = 0; i < objectsToHighlight.Count; i++)
            {
                objectsToHighlight[i].transform.SetParent(objectsToHighlightParents[i]);
                objectsToHighlight[i].transform.SetSiblingIndex(objectsToHighlightSiblingIndices[i]);
            }
            // Both ace piles are queued for redraw before FireUpdate so their cards are redrawn
            // after being put back.
            SingleScript<GameScript>.I.pilesToRedraw.Add(heartAce.CardPile);
            SingleScript<GameScript>.I.pilesToRedraw.Add(clubAce.CardPile);
            SingleScript<GameScript>.I.FireUpdate();
            SingleScript<GameScript>.I.UnpauseGame(false);
            forceCanUseMagnet = true;
            SingleScript<GameScript>.I.AutoFlyToSuit = true;
            // Deferred one frame, then CardAddedActions runs for the heart ace with PileTable3.
            DeferredRun.RunNextFrame(() => SingleScript<GameScript>.I.CardAddedActions(piles[PileType.PileTable3], heartAce));
            CurState = State.Hints;
            // The step becomes Hints first, and the hint popup follows one second later.
            DeferredRun.Run(1f, () => ShowHint());
        };
        Popup.ShowPopup(PopupType.Tutorial, closeAction);
    }

    /// <summary>
    /// Does not check the current step; it replaces the shared highlight lists with only the hint
    /// button.
    /// </summary>
    public static void ShowHint()
    {
        GameScreenUI.runtime.hintButton.SetActive(true);
        objectsToHighlight = new List<GameObject>();
        objectsToHighlightParents = new List<Transform>();
        objectsToHighlightSiblingIndices = new List<int>();
        objectsToHighlight.Add(GameScreenUI.runtime.hintButton);
        objectsToHighlightParents.Add(GameScreenUI.runtime.hintButton.transform.parent);
        objectsToHighlightSiblingIndices.Add(GameScreenUI.runtime.hintButton.transform.GetSiblingIndex());
        System.Action closeAction = () =>
        {
            for (int i = 0; i < objectsToHighlight.Count; i++)
            {
                objectsToHighlight[i].transform.SetParent(objectsToHighlightParents[i]);
                objectsToHighlight[i].transform.SetSiblingIndex(objectsToHighlightSiblingIndices[i]);
            }
            // Closing this popup moves straight to Tournament.
            CurState = State.Tournament;
        };
        Popup.ShowPopup(PopupType.Tutorial, closeAction);
    }
    #endregion

    #region 3 Tournament
    /// <summary>
    /// With checkOnly the caller learns whether this step is due without showing anything. Closing
    /// jumps to Undo, skipping Magic, shows the magic button and opens the tournament screen.
    /// </summary>
    public static bool TryShowAfterFirstTraining(bool checkOnly)
    {
        if (CurState != State.Tournament)
            return false;

        if (checkOnly)
            return true;

        System.Action closeAction = () =>
        {
            CurState = State.Undo;
            GameScreenUI.runtime.magicButton.SetActive(true);
            ScreenUI.ChangeScreen(ScreenType.Tournament, true);
        };
        Popup.ShowPopup(PopupType.Tutorial, closeAction);
        return true;
    }

    public static bool TryShowAfterGameInTournament(System.Action callback)
    {
        if (CurState != State.Undo && CurState != State.Magnet)
            return false;

        // The step only changes in a close callback, so the Magnet check below sees the step as it
        // stands after the Undo block.
        if (CurState == State.Undo)
        {
            System.Action closeAction = () =>
            {
                GameScreenUI.runtime.undoButton.SetActive(true);
                CurState = State.Magnet;
                if (callback != null)
                    callback();
            };
            Popup.ShowPopup(PopupType.Tutorial, closeAction);
        }

        if (CurState == State.Magnet)
        {
            System.Action closeAction = () =>
            {
                CurState = State.StarterPack;
                GameScreenUI.runtime.magnetButton.SetActive(true);
                if (callback != null)
                    callback();
            };
            Popup.ShowPopup(PopupType.Tutorial, closeAction);
        }
        return true;
    }
    #endregion

    #region 4 Magic Contest
    /// <summary>
    /// Always returns false and never calls the callback.
    /// </summary>
    public static bool TryShowAfterTournamentWon(System.Action callback)
    {
        return false;
    }

    public static bool TryShowAfterMagicContest(bool startingTutorial = false)
    {
        // A chain left at MagicContest or Levels restarts from StarterPack.
        if (CurState == State.MagicContest || CurState == State.Levels)
            CurState = State.StarterPack;

        if (CurState != State.StarterPack)
            return false;
        // With startingTutorial the method reports the step is due without showing popups.
        if (startingTutorial)
            return true;

        // Three popups run in sequence, each opened from the previous one's close callback:
        // StarterPack sets MagicContest, MagicContest sets Levels, and the last tutorial popup
        // sets Done and opens the world tour screen.
        System.Action closeAction = () =>
        {
            CurState = State.MagicContest;
            System.Action closeAction1 = () =>
            {
                CurState = State.Levels;
                System.Action closeAction2 = () =>
                {
                    CurState = State.Done;
                    ScreenUI.ChangeScreen(ScreenType.WorldTour, true);
                };
                Popup.ShowPopup(PopupType.Tutorial, closeAction2);
            };
            Popup.ShowPopup(PopupType.MagicContest, closeAction1);
        };
        Popup.ShowPopup(PopupType.StarterPack, closeAction);
        return true;
    }
    #endregion
    #endregion
}
