/*
 * Drives the main menu. Each activation fills in the player avatar, the magic count, the badge row
 * and the unread-message counter, and shows or hides the Facebook connect button. It may also open
 * a chain of startup popups. The badge row shows the current badge and, below the top badge, the
 * next one with a progress bar taken from PlayerProfile.BadgeProgress. Facebook login events are
 * removed and re-added on each activation and removed on deactivation, so repeated activations add
 * no duplicate handlers. The public button handlers play a click sound and switch screens, some
 * through the loading screen while data is fetched.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StartScreenUI : ScreenUI
{
    [SerializeField] private GameObject playerPrefab;
    [SerializeField] private Transform playerAvaPlace;
    [SerializeField] private GameObject connectFacebookButton;
    [SerializeField] private Image currentBadge, nextBadge;
    [SerializeField] private TextMeshProUGUI currentBadgeName, nextBadgeName;
    [SerializeField] private RectTransform badgeProgress;
    [SerializeField] private TextMeshProUGUI magicCount;
    [SerializeField] private RectTransform topFrame;
    /// <summary>
    /// Anchored position that SetIPhoneXLayout gives topFrame in place of its prefab position.
    /// </summary>
    [SerializeField] private Vector2 iPhoneXTopFramePos;
    private UIAvatar player;
    [SerializeField] private GameObject go_MessagesCount;
    [SerializeField] private TextMeshProUGUI lbl_MessagesCount;
    /// <summary>
    /// Hides the screen, spawns the avatar under playerAvaPlace at 75% scale in Score mode, and
    /// subscribes the magic label, the message counter and the Facebook init check.
    /// DeactivateScreen does not remove these three subscriptions, so they stay live while the
    /// screen is hidden.
    /// </summary>
    protected override void InitScreen()
    {
        base.InitScreen();
        DeactivateScreen();
        var avatar = Instantiate(playerPrefab, playerAvaPlace);
        player = avatar.GetComponent<UIAvatar>();
        player.SetType(UIAvatar.UIAvatarType.Score);
        player.transform.localScale = new Vector3(0.75f, 0.75f, 1);
        PlayerProfile.magicCountChangedAction += magicAmount => magicCount.text = magicAmount.ToString();
        MessagesManager.event_MessagesUpdated += UpdateMessages;
        FBManager.I.OnInitCompleteAction += CheckFacebookConnected;
    }

    override protected void SetIPhoneXLayout()
    {
        topFrame.anchoredPosition = iPhoneXTopFramePos;
    }

    public override void ActivateScreen(object param = null)
    {
        base.ActivateScreen(param);

        player.SetPlayer(PlayerProfile.PlayerAvatarModel, false);

        magicCount.text = PlayerProfile.Magic.ToString();

        // Removing the handlers before adding them means an activation leaves each handler
        // subscribed at most once. Login success and account change are watched only while logged
        // out; logout is always watched so that the button can reappear.
        FBManager.I.event_loginSuccess -= CheckFacebookConnected;
        FBManager.I.event_loginChangeAccount -= CheckFacebookConnected;
        FBManager.I.event_logout -= CheckFacebookConnected_OnLogout;
        if (!FBManager.I.IsLoggedIn)
        {
            FBManager.I.event_loginSuccess += CheckFacebookConnected;
            FBManager.I.event_loginChangeAccount += CheckFacebookConnected;
        }
        FBManager.I.event_logout += CheckFacebookConnected_OnLogout;
        
        // Sets the button from the current login state, since none of the events may fire.
        CheckFacebookConnected();
        
        BadgeType playerBadge = PlayerProfile.Badge;
        currentBadge.sprite = BadgeSpritesProvider.I.badgeSprites[playerBadge];
        

        // Rookie shows only the tournaments-won count, e.g. "(3)". Other badges prefix the
        // localized name, looked up as "levels_screen." plus the enum name in lower case.
        if (playerBadge == BadgeType.Rookie)
        {
            currentBadgeName.text = $"({PlayerProfile.TournamentsWon})";
        }
        else
        {
            currentBadgeName.text = Localization.Value("levels_screen." + playerBadge.ToString().ToLower()) + $" ({PlayerProfile.TournamentsWon})";
        }
        // Treats Legend as the top badge and takes the next one as playerBadge + 1.
        // BadgeProvider.badges is indexed by that enum's int value, and its min is shown in
        // parentheses after the name.
        if (playerBadge != BadgeType.Legend)
        {
            BadgeType nextBadgeType = playerBadge + 1;
            nextBadge.sprite = BadgeSpritesProvider.I.badgeSprites[nextBadgeType];
            nextBadgeName.text = Localization.Value("levels_screen." + nextBadgeType.ToString().ToLower()) +
                $" ({BadgeProvider.badges[(int)nextBadgeType].min})";
            // Sets the bar's right anchor to BadgeProgress: 0.4 puts the right edge at 40% of the
            // parent's width.
            badgeProgress.anchorMax = new Vector2(PlayerProfile.BadgeProgress, badgeProgress.anchorMax.y);
        }
        else
        {
            // At Legend the next-badge widgets are hidden and the bar is set to full.
            nextBadge.gameObject.SetActive(false);
            nextBadgeName.gameObject.SetActive(false);
            badgeProgress.anchorMax = new Vector2(1, badgeProgress.anchorMax.y);
        }

        UpdateMessages();

        // Shows at most one popup chain. If the saved contest reset time differs from the cached
        // leaderboards' next reset, the contest popup is shown with the sale check as its action.
        // Otherwise the subscription popup is tried, falling back to the sale check.
        bool starterPackOpened = false;
        if (LeaderboardsManager.CachedLeaderboards != null)
        {
            // The new reset time is saved before the popup, so the contest popup appears once per
            // reset value. A saved value that does not parse is overwritten without any popup. No
            // popup chain is started at all when no leaderboards are cached.
            if (DateTime.TryParse(SaveManager.GetCurContestResetTime(), out DateTime resetTime))
            {
                if (resetTime != LeaderboardsManager.CachedLeaderboards.NextReset_UTC)
                {
                    SaveManager.SetCurContestResetTime(LeaderboardsManager.CachedLeaderboards.NextReset_UTC.ToString());
                    Action topFinishersAction = () =>
                    {
                        TryOpenSalePopup();
                    };
                    Popup.ShowPopup(PopupType.MagicContest, topFinishersAction);
                    starterPackOpened = true;
                }
            }
            else
            {
                SaveManager.SetCurContestResetTime(LeaderboardsManager.CachedLeaderboards.NextReset_UTC.ToString());
            }
        }
        if (!starterPackOpened)
        {
            TryOpenSubscriptionPopup(TryOpenSalePopup);
        }
    }

    /// <summary>
    /// Shows the starter pack only after the tutorial, while a sale is active and not yet marked
    /// shown; setting Sale.shown keeps it from repeating.
    /// </summary>
    void TryOpenSalePopup()
    {
        if (Tutorial.IsPassed && PlayfabTitleDataSalesContainer.SaleIsActive_s() && !PlayfabTitleDataSalesContainer.Sale.shown)
        {
            Popup.ShowPopup(PopupType.StarterPack);
            PlayfabTitleDataSalesContainer.Sale.shown = true;
        }
    }

    /// <summary>
    /// Skips the popup when the subscription is on, the account is new, the popup was shown before,
    /// or the tutorial is unfinished. In each skip case it calls notShownAction. The shown flag is
    /// saved before the popup opens.
    /// </summary>
    void TryOpenSubscriptionPopup(Action notShownAction)
    {
        if (PlayerProfile.SubscriptionMagicOn || NetworkManager.isNewAccount || SaveManager.GetSubscriptionPopupShown() || !Tutorial.IsPassed)
        {
            notShownAction();
            return;
        }
        SaveManager.SetSubscriptionPopupShown();
        Popup.ShowPopup(PopupType.Subscription);
    }

    /// <summary>
    /// Shows the number of cached messages and hides the counter at zero. With no cache yet, it
    /// hides the counter, waits until no fetch is in progress and tries once more. If the cache is
    /// still null, the counter stays hidden.
    /// </summary>
    void UpdateMessages()
    {
        if (MessagesManager.CachedMessages != null)
        {
            if (MessagesManager.CachedMessages.Count > 0)
            {
                SetMessagesCountText(MessagesManager.CachedMessages.Count.ToString());
            }
            else
            {
                SetMessagesCountText(string.Empty);
            }
        }
        else
        {
            SetMessagesCountText(string.Empty);
            DeferredRun.Run(
                () => { return MessagesManager.tryGetMessagesInProgress == false; },
                () => {
                    if (MessagesManager.CachedMessages != null)
                    {
                        if (MessagesManager.CachedMessages.Count > 0)
                        {
                            SetMessagesCountText(MessagesManager.CachedMessages.Count.ToString());
                        }
                        else
                        {
                            SetMessagesCountText(string.Empty);
                        }
                    }
                }
                );
        }
    }

    /// <summary>
    /// A null or empty text hides the counter object; the label text is set either way.
    /// </summary>
    void SetMessagesCountText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            go_MessagesCount.SetActive(false);
        }
        else
        {
            go_MessagesCount.SetActive(true);
        }
        lbl_MessagesCount.text = text;
    }

    /// <summary>
    /// Removes the same three Facebook handlers that ActivateScreen adds, so the hidden screen
    /// stops reacting to login changes.
    /// </summary>
    public override void DeactivateScreen()
    {
        base.DeactivateScreen();
        FBManager.I.event_loginSuccess -= CheckFacebookConnected;
        FBManager.I.event_loginChangeAccount -= CheckFacebookConnected;
        FBManager.I.event_logout -= CheckFacebookConnected_OnLogout;
    }

    /// <summary>
    /// While logged out and before the invitation is marked shown, opens the invitation popup with
    /// the caller as its action and returns true so the caller stops. This method never sets the
    /// shown flag.
    /// </summary>
    bool TryShowInvitationPopup(Action action)
    {
        if (!FBManager.I.IsLoggedIn && !SaveManager.GetInvitationShown())
        {
            Popup.ShowPopup(PopupType.UserInvitation, action);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks run in this order: invitation popup, base-rules tutorial, then the click sound and
    /// the practice lock. Both early exits pass StartTraining back as the continuation, so the flow
    /// restarts from the top. A positive PracticeUnlockTime opens the wait popup instead of
    /// training.
    /// </summary>
    public void StartTraining()
    {
        if (TryShowInvitationPopup(StartTraining))
        {
            return;
        }

        if (Tutorial.CurState == Tutorial.State.BaseRules &&
            Tutorial.TryShowBaseRules(delegate { StartTraining(); })) return;

        SoundController.PlaySound(AudioClipName.cards_button_click01);
        if (PlayerProfile.PracticeUnlockTime > 0)
        {
            Popup.ShowPopup(PopupType.LostWait, new LostWaitPopupModel { lost = false, isTournament = false });
            return;
        }
        AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.StartPractice);
        ChangeScreen(ScreenType.Training, true);
    }

    /// <summary>
    /// The click sound plays here before the checks. When the tutorial does not yet allow
    /// tournaments, it falls through to StartTraining, which runs its own checks and plays the
    /// sound again.
    /// </summary>
    public void StartTournament()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);

        if (TryShowInvitationPopup(StartTournament))
        {
            return;
        }

        if (!Tutorial.CanStartTournament)
        {
            StartTraining();
            return;
        }

        ChangeScreen(ScreenType.WorldTour);
    }

    /// <summary>
    /// Shows the loading screen while leaderboards are fetched; success opens Leaderboards with the
    /// data, and failure goes back to Start.
    /// </summary>
    public void ShowRatingScreen()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        ChangeScreen(ScreenType.Loading);
        LeaderboardsManager.GetLeaderboards(
            (leaderboards) =>
            {
                ChangeScreen(ScreenType.Leaderboards, leaderboards);
            },
            () =>
            {
                ChangeScreen(ScreenType.Start);
            },
            false);
    }

    public void ShowShopScreen()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        ChangeScreen(ScreenType.Shop, ScreenType.Start);
    }

    /// <summary>
    /// One-shot handler for a profile that arrives after a Facebook login. It refreshes the whole
    /// screen, re-enables the input that ConnectToFacebook disabled, and unsubscribes itself.
    /// </summary>
    void ReactivateScreen()
    {
        Debug.Log("LOGIN START");
        ActivateScreen();
        EventSystemEnabler.I.Enable();
        PlayerProfile.playerProfileGot -= ReactivateScreen;
    }

    /// <summary>
    /// One-shot handler: redraws the avatar when the profile avatar has loaded, then unsubscribes.
    /// </summary>
    void RefreshPlayer()
    {
        player.SetPlayer(PlayerProfile.PlayerAvatarModel, false);
        PlayerProfile.playerAvatarLoadedAction -= RefreshPlayer;
    }

    /// <summary>
    /// Disables UI input, then runs Facebook init followed by login. The first and third login
    /// callbacks subscribe ReactivateScreen and log in to the backend with the Facebook id; input
    /// comes back in ReactivateScreen. The second login callback and init failure re-enable input
    /// directly. RefreshPlayer is subscribed up front and stays subscribed until an avatar load
    /// fires.
    /// </summary>
    public void ConnectToFacebook()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        EventSystemEnabler.I.Disable();
        PlayerProfile.playerAvatarLoadedAction += RefreshPlayer;
        FBManager.I.Init(
            () =>
            {
                FBManager.I.Login(
                    () =>
                    {
                        PlayerProfile.playerProfileGot += ReactivateScreen;
                        NetworkManager.I.LoginWithFacebookId();
                    },
                    () => { EventSystemEnabler.I.Enable(); },
                    () =>
                    {
                        PlayerProfile.playerProfileGot += ReactivateScreen;
                        NetworkManager.I.LoginWithFacebookId();
                    }
                    );
            },
            () =>
            {
                EventSystemEnabler.I.Enable();
            });
    }

    /// <summary>
    /// On logout the button is shown without checking IsLoggedIn.
    /// </summary>
    void CheckFacebookConnected_OnLogout()
    {
        connectFacebookButton.SetActive(true);
    }

    void CheckFacebookConnected()
    {
        if (FBManager.I.IsLoggedIn)
        {
            connectFacebookButton.SetActive(false);
        }
        else
        {
            connectFacebookButton.SetActive(true);
        }
    }

    public void OpenSettings()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        Popup.ShowPopup(PopupType.Settings);
    }

    /// <summary>
    /// Back or escape asks for confirmation before exiting the application.
    /// </summary>
    protected override void EscapeButtonPressed()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        Popup.ShowPopup(PopupType.ExitConfirmation, ExitConfirmationPopup.ExitType.Application);
    }

    /// <summary>
    /// Same loading pattern as ShowRatingScreen; on success the messenger gets the messages and
    /// Start as prevScreenType.
    /// </summary>
    public void OpenMessenger()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        ChangeScreen(ScreenType.Loading);
        MessagesManager.GetMessages(
            (messages) =>
            {
                ChangeScreen(ScreenType.Messenger, new MessengerScreenParam { messages = messages, prevScreenType = ScreenType.Start });
            },
            () =>
            {
                ChangeScreen(ScreenType.Start);
            },
            false);
    }

    public void OpenLevels()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        ChangeScreen(ScreenType.Levels);
    }

    /// <summary>
    /// Opens the starter pack directly, without the sale or tutorial checks used in
    /// TryOpenSalePopup.
    /// </summary>
    public void OpenStarterPack()
    {
        Popup.ShowPopup(PopupType.StarterPack);
    }
}
