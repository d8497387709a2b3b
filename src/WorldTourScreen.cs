/*
 * Runs the world-tour screen: one country map shown at a time, flag locks, and the magic, star,
 * message and quest counters. ActivateScreen picks the country, flies any newly earned stars, and
 * then shows a tutorial or the balloon popup. It also refreshes the locks and counters and scrolls
 * the flag strip once. OpenCountry unhooks the previous map and wires the new one to
 * LaunchTournament and GoToNextCountry. Unlocking a country goes through the balloon popup, whose
 * close callback refreshes the locks and moves on. The static curCountryNum keeps the chosen
 * country between activations.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

public class WorldTourScreen : ScreenUI
{
    /// <summary>
    /// -1 means no country has been chosen yet, so the first activation opens the last opened
    /// country.
    /// </summary>
    public static int curCountryNum = -1;
    [SerializeField] private TextMeshProUGUI magicCount;
    [SerializeField] private TextMeshProUGUI starsCount;
    [SerializeField] private TextMeshProUGUI countryName;
    [SerializeField] private GameObject[] countryLocks;
    [SerializeField] private GameObject[] countryPrefabs;
    [SerializeField] private Transform selection;
    [SerializeField] private Transform flagsScrollContent;
    [SerializeField] private GameObject leftArrow;
    [SerializeField] private GameObject rightArrow;
    [SerializeField] private GameObject go_MessagesCount;
    [SerializeField] private TextMeshProUGUI lbl_MessagesCount;
    [SerializeField] private GameObject go_QuestsCount;
    [SerializeField] private TextMeshProUGUI lbl_QuestsCount;
    [SerializeField] private GameObject go_QuestsBtn;

    [SerializeField] private GameObject tutorialArrow;
    [SerializeField] private RectTransform topFrame;
    [SerializeField] private Vector2 iPhoneXTopFramePos;
    private WTCountry curCountry;

    private float flagsScrollContentBasePos;

    /// <summary>
    /// While true, LaunchTournament ignores city clicks.
    /// </summary>
    public static bool buttonsBlocked;

    protected override void InitScreen()
    {
        base.InitScreen();

        // The screen starts deactivated with every country map hidden, and OpenCountry later turns
        // on exactly one.
        DeactivateScreen();

        for (int i = 0; i < countryPrefabs.Length; i++)
            countryPrefabs[i].SetActive(false);

        // Subscribe
        PlayerProfile.magicCountChangedAction += (magicAmount => {magicCount.text = magicAmount.ToString();});
        MessagesManager.event_MessagesUpdated += UpdateMessages;
        ActiveQuestsContainer.event_QuestsUpdated += UpdateQuests;
    }

    protected override void SetIPhoneXLayout()
    {
        topFrame.anchoredPosition = iPhoneXTopFramePos;
    }

    private void Start()
    {
        // The starting X of the flag strip. ActivateScreen offsets the strip from this value to
        // bring the current flag into view.
        flagsScrollContentBasePos = flagsScrollContent.localPosition.x;
    }

    private void UpdateMessages()
    {
        // Once messages are cached, the badge shows their count, or hides at zero.
        if (MessagesManager.CachedMessages != null)
        {
            if (MessagesManager.CachedMessages.Count > 0)
                SetMessagesCountText(MessagesManager.CachedMessages.Count.ToString());
            else
                SetMessagesCountText(string.Empty);
        }
        else
        {
            // While nothing is cached, the badge hides, then refreshes once no fetch is in
            // progress. If the fetch leaves the cache null, the badge stays hidden.
            SetMessagesCountText(string.Empty);

            DeferredRun.Run(
                () => MessagesManager.tryGetMessagesInProgress == false,
                () =>
                {
                    if (MessagesManager.CachedMessages != null)
                    {
                        if (MessagesManager.CachedMessages.Count > 0)
                            SetMessagesCountText(MessagesManager.CachedMessages.Count.ToString());
                        else
                            SetMessagesCountText(string.Empty);
                    }
                });
        }
    }

    private void SetMessagesCountText(string text)
    {
        // An empty text hides the badge, which is how a zero count shows as no badge.
        if (string.IsNullOrEmpty(text))
            go_MessagesCount.SetActive(false);
        else
            go_MessagesCount.SetActive(true);

        lbl_MessagesCount.text = text;
    }

    /// <summary>
    /// Makes the initial scroll to the current flag happen only on the first activation.
    /// </summary>
    public bool flagsSet;
    public override void Update()
    {
        base.Update();

        // The ScrollRect is found two parents above the content every frame. Each arrow hides
        // within 1% of its edge, and SetActive is called only when the state changes.
        if (flagsScrollContent.parent.parent.GetComponent<ScrollRect>().horizontalNormalizedPosition <= 0.01f)
        {
            if (leftArrow.activeSelf)
                leftArrow.SetActive(false);
        }
        else
        {
            if (!leftArrow.activeSelf)
                leftArrow.SetActive(true);
        }

        if (Mathf.Abs(flagsScrollContent.parent.parent.GetComponent<ScrollRect>().horizontalNormalizedPosition) >= 0.99f)
        {
            if (rightArrow.activeSelf)
                rightArrow.SetActive(false);
        }
        else
        {
            if (!rightArrow.activeSelf)
                rightArrow.SetActive(true);
        }
    }

    private void CountryUnlocked()
    {
        UpdateLocks();
        GoToCountry(curCountryNum + 1);
    }

    private void TryOpenBalloonPopup()
    {
        Action onPopupClosed = CountryUnlocked;

        // The popup appears only when the player is on the last city of the last opened country
        // and that country is passed. With 5 cities, curCityNum must be 4. Closing it runs
        // CountryUnlocked, which refreshes the locks and opens the next country.
        if (curCountryNum == PlayerProfile.WTProgress.GetLastOpenedCountryNum() &&
            PlayerProfile.curCityNum == PlayerProfile.WTProgress.GetLastOpenedCountry().citiesProgress.Count - 1 &&
            PlayerProfile.WTProgress.GetLastOpenedCountry().Passed)
        {
            Popup.ShowPopup(PopupType.Balloon, onPopupClosed);
        }
    }

    public override void ActivateScreen(object param = null)
    {
        QuestsManager.QuestsForceDisabled = false;

        // The first activation uses the last opened country, an int parameter picks a country
        // explicitly, and otherwise the current country is reopened.
        if (curCountryNum == -1)
            OpenCountry(PlayerProfile.WTProgress.GetLastOpenedCountryNum());
        else if (param is int)
            OpenCountry((int) param);
        else
            OpenCountry(curCountryNum);

        List<int> newStarNums = PlayerProfile.NewStars;

        if (newStarNums != null && newStarNums.Count > 0)
        {
            // If the tutorial starts, input is disabled for the star flight. The flight's callback
            // re-enables it when the follow-up tutorial shows, and otherwise tries the balloon
            // popup.
            if (Tutorial.TryShowAfterMagicContest(startingTutorial: true))
                SingleScript<EventSystemEnabler>.I.Disable();

            curCountry.FlyStars(PlayerProfile.curCityNum, newStarNums, () =>
            {
                if (Tutorial.TryShowAfterMagicContest(startingTutorial: false))
                    SingleScript<EventSystemEnabler>.I.Enable();
                else
                    TryOpenBalloonPopup();
            });
        }
        else
        {
            Tutorial.TryShowAfterMagicContest(startingTutorial: false);
            TryOpenBalloonPopup();
        }

        UpdateLocks();
        magicCount.text = PlayerProfile.Magic.ToString();

        WTCountryProgress countryProgress = PlayerProfile.WTProgress.GetCountryProgress(curCountryNum);
        int stars = 0;
        // Each city contributes up to three stars through three flag bits, and the total is cities
        // × 3. For example, three cities with Star1|Star2, Star3 and no flags read "3/9".
        countryProgress.citiesProgress.ForEach(p => 
        {
            if ((p & WTCityProgressState.Star1) != 0) stars++;
            if ((p & WTCityProgressState.Star2) != 0) stars++;
            if ((p & WTCityProgressState.Star3) != 0) stars++;
        });
        starsCount.text = stars + "/" + SOSingleton<WTConfigProvider>.I.countries[curCountryNum].cities.Count * 3;

        if (!flagsSet)
        {
            Action scrollContentBack = () => 
            {
                // Shifts the strip left by the current flag's parent X, scaled by its
                // grandparent's scale, so that flag sits at the base position. It runs on the next
                // frame.
                flagsScrollContent.localPosition = new Vector3(flagsScrollContentBasePos - countryLocks[curCountryNum].transform.parent.localPosition.x * countryLocks[curCountryNum].transform.parent.parent.localScale.x, flagsScrollContent.localPosition.y, flagsScrollContent.localPosition.z);
            };
            
            DeferredRun.RunNextFrame(scrollContentBack);

            flagsSet = true;
        }

        base.ActivateScreen();

        if (Tutorial.CurState == Tutorial.State.Tournament)
            tutorialArrow.SetActive(true);
        else
            tutorialArrow.SetActive(false);

        UpdateMessages();
        UpdateQuests();

        if (QuestsManager.IsQuestsEnabled && !PlayerProfile.QuestsWindowWasOpened)
        {
            Action onPopupClosed = () =>
            {
                Popup.ShowPopup(PopupType.Quests);
                PlayerProfile.QuestsWindowWasOpened = true;
            };
                       
            // The quests popup is shown once per profile, after QuestsPopup.CanOpen is true and no
            // other popup is open. The flag is saved only when the popup actually shows.
            DeferredRun.Run(
                () => QuestsPopup.CanOpen && Popup.CurrentPopupType == PopupType.None,
                onPopupClosed);
        }
    
        go_QuestsBtn.SetActive(QuestsManager.IsQuestsEnabled);
    }



    private void UpdateLocks() 
    {
        for (int i = 0; i < countryLocks.Length; i++)
        {
            countryLocks[i].SetActive(!PlayerProfile.WTProgress.GetCountryOpened(i));
        }
    }




    public void OpenMessenger()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        // The Loading screen covers the fetch. Success opens the Messenger with WorldTour as the
        // screen to return to, and failure goes to the Start screen.
        ScreenUI.ChangeScreen(ScreenType.Loading);

        MessagesManager.GetMessages(

            // On messages loaded
            messages =>
            {
                ScreenUI.ChangeScreen(
                    ScreenType.Messenger,
                    new MessengerScreenParam
                    {
                        messages = messages,
                        prevScreenType = ScreenType.WorldTour
                    });
            },

            // On fail
            () => { ScreenUI.ChangeScreen(ScreenType.Start); }
        );
    }

    public void AddMagic()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
		ScreenUI.ChangeScreen(ScreenType.Shop, ScreenType.WorldTour);
    }

    public void OpenHelp()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
    }

    public void Close()
    {
        // Closing is ignored during the StarterPack tutorial. Otherwise the map zoom is reset
        // before leaving.
        if (Tutorial.CurState == Tutorial.State.StarterPack)
            return;

        SoundController.PlaySound(AudioClipName.cards_button_click01);

        curCountry.GetComponent<PinchZoom>().InstantReset();

        ScreenUI.ChangeScreen(ScreenType.Start);
    }

    private void LaunchTournament(int cityNum)
    {
        if (buttonsBlocked)
            return;

        // Clicks on locked cities do nothing. For an opened city, the tournament is recorded
        // first, then either the wait popup (unlock time still positive) or the briefing is shown.
        if (!PlayerProfile.WTProgress.GetCityOpened(curCountryNum, cityNum))
            return;

        PlayerProfile.SetWTTournament(curCountryNum, cityNum);

        if (PlayerProfile.TournamentUnlockTime > 0)
            Popup.ShowPopup(PopupType.LostWait, new LostWaitPopupModel { lost = false, isTournament = true });
        else
            Popup.ShowPopup(PopupType.CityBriefing);
    }

    public void OpenCountry(int countryNum)
    {
        if (curCountry != null)
        {
            // Unhooking the delegates keeps the hidden map from calling back into this screen.
            curCountry.goToNextCountry = null;
            curCountry.cityClicked = null;

            curCountry.GetComponent<PinchZoom>().InstantReset();
            curCountry.gameObject.SetActive(false);
        }

        // countryPrefabs, countryLocks and the config's countries are indexed by the same country
        // number.
        curCountry = countryPrefabs[countryNum].GetComponent<WTCountry>();
        countryPrefabs[countryNum].SetActive(true);
		curCountryNum = countryNum;
        curCountry.goToNextCountry = GoToNextCountry;
        curCountry.cityClicked = LaunchTournament;
        selection.position = countryLocks[countryNum].transform.position;
        countryName.text = Localization.Value(SOSingleton<WTConfigProvider>.I.countries[countryNum].countryName);
        curCountry.Init(SOSingleton<WTConfigProvider>.I.countries[curCountryNum], PlayerProfile.WTProgress.countriesProgress[curCountryNum]);
        curCountry.RunBalloonAnimation();

		UpdateQuests();
    }

    public void GoToCountry(int countryNum)
    {
        if (!PlayerProfile.WTProgress.GetCountryOpened(countryNum))
            return;

        OpenCountry(countryNum);
    }

    private void GoToNextCountry()
    {
        // On the last country this does nothing. A locked next country gets the balloon popup
        // instead of opening directly.
        if (PlayerProfile.WTProgress.countriesProgress.Count <= curCountryNum + 1)
			return;

        if (!PlayerProfile.WTProgress.GetCountryOpened(curCountryNum + 1))
        {
            Action onPopupClosed = CountryUnlocked;

            Popup.ShowPopup(PopupType.Balloon, onPopupClosed);
            return;
        }

        GoToCountry(curCountryNum + 1);
    }

    public void LeftArrowClick()
    {
    }

    public void RightArrowClick()
    {
    }

    protected override void EscapeButtonPressed() 
    {
        Close();
    }



    public override void DeactivateScreen()
    {
        base.DeactivateScreen();

        // Stopping the coroutines removes stars still in flight, so their finish callback never
        // runs for that flight.
        if (curCountry != null)
            curCountry.FinishAllCoroutines();
    }


	
    public void OpenQuests()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        Popup.ShowPopup(PopupType.Quests);
    }



    public void UpdateQuests()
    {
        // The quest badge shows the number of quests ready to claim, and hides when the list is
        // null or empty.
        List<ActiveQuest> notClaimedQuests = PlayerProfile.ActiveQuests.GetReadyToClaimQuests();
        if (notClaimedQuests != null && notClaimedQuests.Count > 0)
        {
            go_QuestsCount.SetActive(true);
            lbl_QuestsCount.text = notClaimedQuests.Count.ToString();
        }
        else
        {
            go_QuestsCount.SetActive(false);
        }
    }
}
