/*
 * Holds the signed-in player's profile as static state. InitPlayerProfile fetches the profile
 * through the cloud script and the score from the leaderboard, migrates legacy magic counts,
 * repairs world-tour and quest data, and signals readiness once both requests have returned.
 * Gameplay code then reads and changes the profile through static properties and methods that
 * raise change events and push updates back. Profile fields, world-tour progress and quests go
 * through one save path that runs a single save at a time and queues other save kinds. Magic and
 * hint counters are synced as accumulated deltas applied to the server's current values, and most
 * members need playerData to be loaded first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Static facade over one player's profile; every member is static, so there is one profile per
/// process.
/// </summary>
public class PlayerProfile
{
    /// <summary>
    /// Serializable profile snapshot. The counters are nullable so that Save can blank them on its
    /// outgoing copy.
    /// </summary>
    [Serializable]
    public class PlayerData
    {
        public string facebookID;
        public string playerName;
        public string avatarURL;
        public int gamesCount;
        public int gamesWonCount;
        public int tournamentsWonCount;
        public DateTime tournamentUnlockTime;
        public DateTime practiceUnlockTime;
        public int? freeTournamentUnlocks;
        public int? hintsCount;
        public int? magicCount;

        public int? freeMagicCount;
        public int? paidMagicCount;
        public bool subscriptionMagicOn;
        public bool autoFlyToSuitEnabled;
        public string rating;
        public Tutorial.State tutorialState;
        public WTProgress wtProgress = new WTProgress();
        public ActiveQuestsContainer activeQuests;
        public bool questsWindowWasOpened;

        /// <summary>
        /// Copies the scalar fields only. The copy's wtProgress is the fresh instance from the
        /// field initializer and its activeQuests is null, so world-tour and quest data must be
        /// handled separately by any caller of Clone.
        /// </summary>
        public PlayerData Clone()
        {
            return new PlayerData()
            {
                facebookID = facebookID,
                playerName = playerName,
                avatarURL = avatarURL,
                gamesCount = gamesCount,
                gamesWonCount = gamesWonCount,
                tournamentsWonCount = tournamentsWonCount,
                tournamentUnlockTime = tournamentUnlockTime,
                practiceUnlockTime = practiceUnlockTime,
                freeTournamentUnlocks = freeTournamentUnlocks,
                hintsCount = hintsCount,
                magicCount = magicCount,
                freeMagicCount = freeMagicCount,
                paidMagicCount = paidMagicCount,
                autoFlyToSuitEnabled = autoFlyToSuitEnabled,
                subscriptionMagicOn = subscriptionMagicOn,
                rating = rating,
                tutorialState = tutorialState,
                questsWindowWasOpened = questsWindowWasOpened,
            };
        }
    }

    /// <summary>
    /// Magic granted in WorldTourCityFinished for each finished world-tour city while the
    /// subscription flag is on.
    /// </summary>
    public const int SUBSCRIPTION_MAGIC_COUNT = 1;

    public static readonly int MaxNameLength = 25;
    /// <summary>
    /// Upper bound for the local and server hint counts, and the size of each gift chunk in
    /// AddHints.
    /// </summary>
    public static readonly int MaxHintsCount = 25;

    #region ACTIONS
    /// <summary>
    /// Each event starts as an empty delegate, so invoking it with no subscribers does not throw.
    /// </summary>
    public static Action playerProfileLoadedAction = delegate { };
    public static Action playerProfileLoadErrorAction = delegate { };
    public static Action playerAvatarLoadedAction = delegate { };

    public static Action<int> magicCountChangedAction = delegate { };
    public static Action<int> hintsCountChangedAction = delegate { };
    public static Action<BadgeType> badgeTypeChangedAction = delegate { };
    public static Action<string> avatarUrlChangedAction = delegate { };
    public static Action<string> facebookIdChangedAction = delegate { };
    public static Action<string> playerNameChangedAction = delegate { };
    public static Action playerProfileGot = delegate { };
    #endregion

    /// <summary>
    /// Null until the profile request succeeds; ProfileLoaded, WTProgress and ActiveQuests test
    /// this, while the other accessors dereference it directly.
    /// </summary>
    private static PlayerData playerData;
    /// <summary>
    /// Leaderboard score: set by the score callback in InitPlayerProfile and then raised locally by
    /// AddScore.
    /// </summary>
    private static int score;
    private static BadgeType badge;
    private static Sprite avatarSprite;
    /// <summary>
    /// Cooldown used by both LockTournament and LockPractice.
    /// </summary>
    private const int tournamentLockMinutes = 8;

    public static int curTournamentPoints;
    public static int curCountryNum;
    public static int curCityNum;
    /// <summary>
    /// One flag per star of the current world-tour city. SetWTTournament and SetNextWTTournament
    /// reset it, and it is handed to PassCity when the city ends.
    /// </summary>
    public static bool[] tournamentStars;
    /// <summary>
    /// Stars earned in the last finished city; it is read only once through NewStars.
    /// </summary>
    private static List<int> newStars;

    /// <summary>
    /// Magic spent since the last ClearMagicSpent, split by pool. The unlock methods send these to
    /// analytics and then clear them.
    /// </summary>
    public static int freeMagicSpent;
    public static int paidMagicSpent;

    /// <summary>
    /// isSaving guards the save path so only one save request runs at a time; saveQueue holds at
    /// most one entry per save kind that waits behind it.
    /// </summary>
    private static bool isSaving = false;
    private static bool waitingForSave = false;
    private static Queue<SaveProfileType> saveQueue = new Queue<SaveProfileType>();

    /// <summary>
    /// Magic and hint changes not yet confirmed by the server. The isSending flags keep a single
    /// delta request in flight for each counter.
    /// </summary>
    private static int freeMagicDeltaToSend = 0;
    private static int paidMagicDeltaToSend = 0;
    private static bool isSendingMagic = false;
    private static int hintsDeltaToSend = 0;
    private static bool isSendingHints = false;

    #region LOAD
    public static void SetAvatarSprite(Sprite sprite)
    {
        avatarSprite = sprite;
    }

    /// <summary>
    /// Starts two requests that share one failure handler: the profile document and the leaderboard
    /// score. Each success sets its own flag, and whichever finishes second sets the in-game state
    /// and raises playerProfileGot, so that event fires exactly once after both succeed.
    /// </summary>
    public static void InitPlayerProfile()
    {
        bool scoresGot = false;
        bool dataGot = false;
        Action failedAction = () =>
        {
            Debug.LogError("Player profile get error.");
            playerProfileLoadErrorAction();
        };


        SingleScript<CloudScript>.I.GetPlayerProfile(
            (data) =>
            {
                if (data == null)
                {
                    failedAction();
                    return;
                }

                // Builds a fresh PlayerData instead of taking the server object, converting the
                // date and enum strings along the way.
                playerData = new PlayerData();
                playerData.subscriptionMagicOn = data.subscriptionMagicOn;
                playerData.autoFlyToSuitEnabled = data.autoFlyToSuitEnabled;
                playerData.avatarURL = data.avatarURL;
                playerData.facebookID = data.facebookID;
                playerData.freeTournamentUnlocks = data.freeTournamentUnlocks;
                playerData.gamesCount = data.gamesCount;
                playerData.gamesWonCount = data.gamesWonCount;
                playerData.hintsCount = data.hintsCount;
                playerData.freeMagicCount = data.freeMagicCount;
                playerData.paidMagicCount = data.paidMagicCount;

                // Migrates a legacy single magic total into the free/paid split when both new
                // counters are zero: the first 10 go to free and the rest to paid. For example, 14
                // becomes free 10 and paid 4, and 6 becomes free 6 and paid 0.
                if (playerData.freeMagicCount == 0 && playerData.paidMagicCount == 0 && data.magicCount != 0)
                {
                    if (data.magicCount > 10)
                    {
                        playerData.freeMagicCount = 10;
                        playerData.paidMagicCount = data.magicCount - playerData.freeMagicCount;
                    }
                    else
                    {
                        playerData.freeMagicCount = data.magicCount;
                        playerData.paidMagicCount = 0;
                    }
                    playerData.magicCount = 0;
                }



                playerData.playerName = data.playerName;
                // Unlock times are stored as strings and normalized to UTC, since the getters
                // subtract them from DateTime.UtcNow.
                playerData.practiceUnlockTime = DateTime.Parse(data.practiceUnlockTime).ToUniversalTime();
                playerData.rating = data.rating;
                playerData.tournamentsWonCount = data.tournamentsWonCount;
                playerData.tournamentUnlockTime = DateTime.Parse(data.tournamentUnlockTime).ToUniversalTime();
                playerData.tutorialState = (Tutorial.State)Enum.Parse(typeof(Tutorial.State), data.tutorialState);
                playerData.wtProgress = data.wtProgress;
                playerData.activeQuests = data.activeQuests;
                playerData.questsWindowWasOpened = data.questsWindowWasOpened;

                // The badge is derived from the tournament wins, not loaded.
                badge = BadgeProvider.ProvideBadge(playerData.tournamentsWonCount);

                LoadAvatar();

                if (playerData.wtProgress == null)
                {
                    playerData.wtProgress = new WTProgress();
                }

                // Adds progress entries for countries that were added to the config after this
                // profile was saved, so that indexing by country number stays in range.
                if (playerData.wtProgress.countriesProgress.Count < SOSingleton<WTConfigProvider>.I.countries.Count)
                {
                    playerData.wtProgress.AddCountries();
                }

                // A saved tutorial state past BaseRules and ahead of the local state marks the
                // local tutorial as fully done.
                if (playerData.tutorialState != Tutorial.State.BaseRules && playerData.tutorialState > Tutorial.CurState)
                {
                    Tutorial.CurState = Tutorial.State.FinalDone;
                }


                // Guarantees a quest container. Truncating lastUpdateDate to its date keeps only
                // the day, before UpdateQuests runs.
                if (ActiveQuests == null)
                {
                    playerData.activeQuests = new ActiveQuestsContainer();
                }
                ActiveQuests.lastUpdateDate = ActiveQuests.lastUpdateDate.Date;
                ActiveQuests.UpdateQuests();

                SingleScript<DataManager>.I.Init();
                playerProfileLoadedAction();
                dataGot = true;
                if (scoresGot)
                {
                    ApplicationState.state = AppState.InGame;
                    playerProfileGot();
                }

                // Asks the server whether a daily reward is due. On true, a hints self-gift is
                // sent, but only if cached messages exist and none of them is already a daily
                // reward, which stops a second gift while one is pending. When the cache is null,
                // no gift is sent.
                PlayfabCallsProvider.ExecuteCloudScript(PlayfabCallsProvider.CloudScriptFunction.checkDailyReward,
                    null,
                    o =>
                {
                    if ((bool)o == true)
                    {
                        if (MessagesManager.CachedMessages != null && MessagesManager.CachedMessages.Any(a => a.IsDailyReward()) == false)
                        {
                            MessagesManager.SendSelfGift(MessagesManager.ContentType.Hints, PlayfabTitleData.Settings.DailyRewardHintsAmount, true);
                        }
                    }
                }, () =>
                {
                    Debug.Log("FAILED CHECK DAILY REWARD");
                });
                SSingleton<Purchaser>.I.CheckSubscription();
            }
            , failedAction);

        // Score half of the join described above. It mirrors the profile callback's check of the
        // other flag.
        Action<int> scoreCB =
            (sc) =>
            {
                score = sc;
                scoresGot = true;
                if (dataGot)
                {
                    ApplicationState.state = AppState.InGame;
                    playerProfileGot();
                }
            };

        LeaderboardsManager.GetCurrentUserScore(scoreCB, failedAction);
    }

    #region WT
    public static bool ProfileLoaded
    {
        get
        {
            return playerData != null;
        }
    }

    /// <summary>
    /// Selects a world-tour city and clears the star flags for a new attempt.
    /// </summary>
    public static void SetWTTournament(int countryNum, int cityNum)
    {
        curCountryNum = countryNum;
        curCityNum = cityNum;
        tournamentStars = new bool[3];
    }

    /// <summary>
    /// Moves to the next city. Past the last city of a country it moves to city 0 of the next
    /// country if that country is opened. Otherwise it steps back and returns false, leaving the
    /// selection unchanged. For example, with 5 cities and curCityNum 4, the index becomes 5, which
    /// is at least 5, so country curCountryNum + 1 is checked.
    /// </summary>
    public static bool SetNextWTTournament()
    {
        curCityNum++;
        if (WTProgress.countriesProgress[curCountryNum].citiesProgress.Count <= curCityNum)
        {
            var nextCountryOpened = WTProgress.GetCountryOpened(curCountryNum + 1);
            if (nextCountryOpened)
            {
                curCountryNum++;
                curCityNum = 0;
            }
            else
            {
                curCityNum--;
                return false;
            }

        }

        tournamentStars = new bool[3];
        return true;
    }

    /// <summary>
    /// Uses -1 for both indices while no world-tour city is selected.
    /// </summary>
    public static void ClearWTTournament()
    {
        curCityNum = -1;
        curCountryNum = -1;
        tournamentStars = null;
    }

    /// <summary>
    /// True for any state other than exactly Opened, that is, once any pass or star flag has been
    /// set on the current city.
    /// </summary>
    public static bool CurCityPlayedBefore
    {
        get
        {
            return WTProgress.countriesProgress[curCountryNum].citiesProgress[curCityNum] != WTCityProgressState.Opened;
        }
    }

    /// <summary>
    /// Read-once: returns the list and clears it, so a second read returns null until the next city
    /// finishes.
    /// </summary>
    public static List<int> NewStars
    {
        get
        {
            var list = newStars;
            newStars = null;
            return list;
        }
    }

    /// <summary>
    /// Score and subscription magic are granted first. wasPassed is read before PassCity because
    /// PassCity changes the city's state.
    /// </summary>
    public static void WorldTourCityFinished(int cityScore)
    {
        AddScore(cityScore);

        if (SubscriptionMagicOn)
            ChangeMagic(SUBSCRIPTION_MAGIC_COUNT, true);

        var prevState = WTProgress.countriesProgress[curCountryNum].citiesProgress[curCityNum];

        var wasPassed = (prevState & WTCityProgressState.Passed) ==
                        WTCityProgressState.Passed;

        // On the first pass of the second city of the first country, quests are force-disabled.
        if (curCountryNum == 0 && curCityNum == 1 && !wasPassed)
        {
            QuestsManager.QuestsForceDisabled = true;
        }

        // PassCity returns the stars gained in this run, and its count drives the quest handlers
        // below.
        newStars = WTProgress.PassCity(curCountryNum, curCityNum, tournamentStars);

        //город в который можно перезаходить, и мы заработали 3 звезды
        var state = WTProgress.countriesProgress[curCountryNum].citiesProgress[curCityNum];
        // Requires at least one new star, so a city that already had all three stars does not
        // trigger the three-star handler again.
        if (newStars.Count > 0 && (state & WTCityProgressState.Star1) == WTCityProgressState.Star1 &&
            (state & WTCityProgressState.Star2) == WTCityProgressState.Star2 &&
            (state & WTCityProgressState.Star3) == WTCityProgressState.Star3)
        {
            QuestsManager.HandleCityPassThreeStars(curCountryNum, curCityNum);
        }

        // The city-pass handler runs only the first time a city is passed.
        if (!wasPassed)
        {
            QuestsManager.HandleCityPass();
        }

        QuestsManager.HandleStarsGained(newStars.Count);

        SaveWTProgress();
    }

    /// <summary>
    /// HandleCountryPass receives the last opened country number read after the attempt. That is
    /// the new country only if OpenCountry actually opened it.
    /// </summary>
    public static void OpenNextCountry()
    {
        OpenCountry(WTProgress.GetLastOpenedCountryNum() + 1);
        QuestsManager.HandleCountryPass(WTProgress.GetLastOpenedCountryNum());
    }

    /// <summary>
    /// Opens the country only when the total stars reach its threshold, which is indexed by country
    /// number in title data. Otherwise nothing changes and nothing is saved.
    /// </summary>
    public static void OpenCountry(int countryNum)
    {
        if (WTProgress.StarCount >= PlayfabTitleData.Settings.StarsNeededForCountries[countryNum])
        {
            WTProgress.OpenCountry(countryNum);
            SaveWTProgress();
        }
    }
    #endregion

    #endregion

    #region GETTERS
    public static int Games
    {
        get
        {
            return playerData.gamesCount;
        }
    }

    public static int GamesWon
    {
        get
        {
            return playerData.gamesWonCount;
        }
    }

    public static int TournamentsWon
    {
        get
        {
            return playerData.tournamentsWonCount;
        }
    }

    /// <summary>
    /// Seconds left until tournaments unlock. The value is negative once the unlock time has
    /// passed, and it is always 0 while the tutorial is not passed.
    /// </summary>
    public static double TournamentUnlockTime
    {
        get
        {
            if (Tutorial.IsPassed == false)
                return 0;

            return (playerData.tournamentUnlockTime - DateTime.UtcNow).TotalSeconds;
        }
    }

    public static double PracticeUnlockTime
    {
        get
        {
            if (Tutorial.IsPassed == false)
                return 0;

            return (playerData.practiceUnlockTime - DateTime.UtcNow).TotalSeconds;
        }
    }

    /// <summary>
    /// Value throws if hintsCount is null. The setter only raises the event; server sync goes
    /// through ChangeHints.
    /// </summary>
    public static int Hints
    {
        get
        {
            return playerData.hintsCount.Value;
        }
        set
        {
            playerData.hintsCount = value;
            hintsCountChangedAction(playerData.hintsCount.Value);
        }
    }

    /// <summary>
    /// The setter records the change as a delta against the local value and applies that delta to a
    /// freshly fetched server value, floored at 0. For example, setting 3 to 2 gives a delta of -1;
    /// a server value of 3 is written as 2, and a server value of 0 stays 0. No failure handler is
    /// passed for the fetch.
    /// </summary>
    public static int FreeTournamentUnlocks
    {
        get
        {
            return playerData.freeTournamentUnlocks.Value;
        }
        set
        {
            int delta = value - playerData.freeTournamentUnlocks.Value;
            playerData.freeTournamentUnlocks = value;
            SingleScript<CloudScript>.I.GetCurrentPlayerProfile(prof =>
            {
                int curVal = Mathf.Max(0, prof.freeTournamentUnlocks + delta);
                SSingleton<MLabCalls>.I.UpdateDocument(MLabCalls.Collection.SKUsers, SingleScript<NetworkManager>.I.PlayFabId, JsonWrapper.SerializeObject(new MLabFreeTournamentModel(curVal)),
                    () =>
                    {
                        Debug.Log("SavePlayerProfileSuccess");
                    }, (err) =>
                    {
                        Debug.Log(err);
                    }, true);
            }, null);
        }
    }

    /// <summary>
    /// Total magic is the sum of both pools, and both Values throw if either is null.
    /// </summary>
    public static int Magic
    {
        get
        {
            return playerData.freeMagicCount.Value + playerData.paidMagicCount.Value;
        }
    }

    /// <summary>
    /// Reads false while the magnet is not yet available in the tutorial, whatever is stored. The
    /// setter saves only on an actual change.
    /// </summary>
    public static bool AutoFlyToSuitEnabled
    {
        get
        {
            if (Tutorial.CanUseMagnet == false)
                return false;

            return playerData.autoFlyToSuitEnabled;
        }
        set
        {
            var needSave = false;
            if (playerData.autoFlyToSuitEnabled != value)
                needSave = true;
            playerData.autoFlyToSuitEnabled = value;

            if (needSave) SaveProfile();
        }
    }

    public static bool SubscriptionMagicOn
    {
        get
        {
            return playerData.subscriptionMagicOn;
        }
        // Unlike the neighbouring setters, this one saves even when the value is unchanged.
        set
        {
            playerData.subscriptionMagicOn = value;
            SaveProfile();
        }
    }

    public static bool QuestsWindowWasOpened
    {
        get
        {
            return playerData.questsWindowWasOpened;
        }
        set
        {
            var needSave = false;
            if (playerData.questsWindowWasOpened != value)
                needSave = true;
            playerData.questsWindowWasOpened = value;
            if (needSave) SaveProfile();
        }
    }

    public static BadgeType Badge
    {
        get
        {
            return badge;
        }
        set
        {
            badge = value;
            badgeTypeChangedAction(badge);
        }
    }

    /// <summary>
    /// Fraction of the way from the current badge's minimum wins to the next badge's minimum. For
    /// example, with minimums 10 and 20 and 15 wins, the result is (15-10)/(20-10) = 0.5.
    /// </summary>
    public static float BadgeProgress
    {
        get
        {
            return (TournamentsWon - BadgeProvider.badges[(int)Badge].min) / (float)(BadgeProvider.badges[(int)Badge + 1].min - BadgeProvider.badges[(int)Badge].min);
        }
    }

    public static string PlayerName
    {
        get
        {
            return playerData.playerName;
        }
        set
        {
            if (playerData.playerName != value)
            {
                playerData.playerName = value;
                SaveProfile();

                playerNameChangedAction(playerData.playerName);
            }
        }
    }

    public static Sprite Avatar
    {
        get
        {
            return avatarSprite;
        }
    }

    /// <summary>
    /// Raises the event without saving. The new ID reaches the server with the next inventory save,
    /// because Save sends a clone that includes facebookID.
    /// </summary>
    public static string FacebookId
    {
        get
        {
            return playerData.facebookID;
        }
        set
        {
            if (playerData.facebookID != value)
            {
                playerData.facebookID = value;
                facebookIdChangedAction(playerData.facebookID);
            }
        }
    }

    /// <summary>
    /// A changed URL is saved, the avatar is reloaded, and the event is raised.
    /// </summary>
    public static string AvatarUrl
    {
        get
        {
            return playerData.avatarURL;
        }
        set
        {
            if (playerData.avatarURL != value)
            {
                playerData.avatarURL = value;
                SaveProfile();
                LoadAvatar();
                avatarUrlChangedAction(playerData.avatarURL);
            }
        }
    }

    /// <summary>
    /// Builds a new model from the current values on every read.
    /// </summary>
    public static UIAvatarModel PlayerAvatarModel
    {
        get
        {
            return new UIAvatarModel()
            {
                avatarSprite = avatarSprite,
                badge = badge,
                name = PlayerName,
                score = score,
            };
        }
    }

    public static int Score
    {
        get
        {
            return score;
        }
    }

    /// <summary>
    /// The rating is stored as a string; a null or unparsable value reads as 0.
    /// </summary>
    public static int Rating
    {
        get
        {
            if (int.TryParse(playerData.rating, out int rating))
                return rating;
            return 0;
        }
    }

    public static int RatingTier
    {
        get
        {
            return ELO.RatingToTier(Rating);
        }
    }

    /// <summary>
    /// Null-safe before loading, unlike most accessors.
    /// </summary>
    public static WTProgress WTProgress
    {
        get
        {
            return playerData == null ? null : playerData.wtProgress;
        }
    }


    public static ActiveQuestsContainer ActiveQuests
    {
        get
        {
            return playerData == null ? null : playerData.activeQuests;
        }
    }
    #endregion

    /// <summary>
    /// Both the success and the failure path raise playerAvatarLoadedAction; on failure the default
    /// avatar is used, so listeners always get the event.
    /// </summary>
    private static void LoadAvatar()
    {
        SSingleton<ImagesLoader>.I.LoadImage(playerData.avatarURL, tex =>
        {
            avatarSprite = tex;
            playerAvatarLoadedAction();
        }, () =>
        {
            avatarSprite = SingleScript<DataManager>.I.defaultAvatar;
            Debug.Log("Player ava load failed : " + playerData.avatarURL);
            playerAvatarLoadedAction();
        });
    }

    /// <summary>
    /// Spends one magic through ChangeMagic, which takes free magic before paid.
    /// </summary>
    public static bool TryUseMagic()
    {
        if (Magic > 0)
        {
            ChangeMagic(-1);
            QuestsManager.HandleMagicUse();
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// A hint is still required in unlimited-hints tutorial mode, but in that mode it is not
    /// consumed.
    /// </summary>
    public static bool TryUseHint()
    {
        if (Hints > 0)
        {
            if (Tutorial.IsUnlimitedHints == false)
                ChangeHints(-1);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// A win saves and, for a practice game, unlocks practice for free, which saves again. A
    /// practice loss starts the practice cooldown. A tournament loss only increments gamesCount
    /// here; the lock comes from TournamentFinished.
    /// </summary>
    public static void GameFinished(bool tournamentGame, bool won = false)
    {
        ++playerData.gamesCount;
        if (won)
        {
            ++playerData.gamesWonCount;
            SaveProfile();

            if (!tournamentGame)
                UnlockPractice(true);
        }

        if (!tournamentGame && !won)
        {
            LockPractice();
        }
    }

    /// <summary>
    /// A win updates the badge only when it changes, so badgeTypeChangedAction fires only on a real
    /// change. A loss starts the tournament cooldown.
    /// </summary>
    public static void TournamentFinished(bool won)
    {
        if (won)
        {
            ++playerData.tournamentsWonCount;
            var b = BadgeProvider.ProvideBadge(playerData.tournamentsWonCount);
            if (Badge != b)
            {
                Badge = b;
            }
            SaveProfile();
        }
        else
        {
            LockTournament();
        }
    }

    public static void LockTournament()
    {
        // Sets the unlock time to now plus 8 minutes in UTC; TournamentUnlockTime then counts down
        // from 480 seconds.
        playerData.tournamentUnlockTime = DateTime.UtcNow + new TimeSpan(0, tournamentLockMinutes, 0);
        SaveProfile();
    }

    public static void LockPractice()
    {
        playerData.practiceUnlockTime = DateTime.UtcNow + new TimeSpan(0, tournamentLockMinutes, 0);
        SaveProfile();
    }

    /// <summary>
    /// Payment order: a forced free unlock, then a free unlock token, then one magic. The decrement
    /// goes through the FreeTournamentUnlocks setter, so it also syncs the server. A magic unlock
    /// logs the spent counters before clearing them. When nothing is available it returns false
    /// without saving.
    /// </summary>
    public static bool UnlockPractice(bool forceFree = false)
    {
        if (forceFree)
        {
            playerData.practiceUnlockTime = DateTime.UtcNow;
        }
        else if (FreeTournamentUnlocks > 0)
        {
            --FreeTournamentUnlocks;
            playerData.practiceUnlockTime = DateTime.UtcNow;
        }
        else if (TryUseMagic())
        {
            AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.UnlockPractice,
                new Dictionary<string, object>() { { "FreeMagicSpent", freeMagicSpent }, { "PaidMagicSpent", paidMagicSpent } });
            ClearMagicSpent();
            playerData.practiceUnlockTime = DateTime.UtcNow;
        }
        else
        {
            return false;
        }
        SaveProfile();
        return true;
    }

    /// <summary>
    /// Same payment order and logging as UnlockPractice, applied to the tournament unlock time.
    /// </summary>
    public static bool UnlockTournament(bool forceFree = false)
    {
        if (forceFree)
        {
            playerData.tournamentUnlockTime = DateTime.UtcNow;
        }
        else if (FreeTournamentUnlocks > 0)
        {
            --FreeTournamentUnlocks;
            playerData.tournamentUnlockTime = DateTime.UtcNow;
        }
        else if (TryUseMagic())
        {
            AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.UnlockTournament,
                new Dictionary<string, object>() { { "FreeMagicSpent", freeMagicSpent }, { "PaidMagicSpent", paidMagicSpent } });
            ClearMagicSpent();
            playerData.tournamentUnlockTime = DateTime.UtcNow;
        }
        else
        {
            return false;
        }
        SaveProfile();
        return true;
    }

    /// <summary>
    /// Raises the cached score and posts the same increment to the leaderboard.
    /// </summary>
    public static void AddScore(int scoreToAdd)
    {
        score = score + scoreToAdd;
        LeaderboardsManager.AddScore(scoreToAdd);
    }

    #region SAVE
    public static void SaveWTProgress()
    {
        SaveProfile(SaveProfileType.WT);
    }

    public static void SaveQuests()
    {
        SaveProfile(SaveProfileType.Quests);
    }

    public static void SaveProfile()
    {
        SaveProfile(SaveProfileType.Inventory);
    }

    /// <summary>
    /// When a save is running, the request is queued once per kind and the method returns. Each
    /// save reads the current data when it starts, so a queued kind still sends the latest state.
    /// For example, two inventory saves during a WT save collapse into one queued inventory save.
    /// An unknown kind does nothing.
    /// </summary>
    private static void SaveProfile(SaveProfileType saveType)
    {
        if (isSaving)
        {
            if (!saveQueue.Contains(saveType))
                saveQueue.Enqueue(saveType);
            return;
        }

        switch (saveType)
        {
            case SaveProfileType.Inventory:
                {
                    Save();
                    break;
                }
            case SaveProfileType.WT:
                {
                    SaveWT();
                    break;
                }
            case SaveProfileType.Quests:
                {
                    SaveQuestsToDB();
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Called from SavingEnded. It starts the next queued save kind, one per finished save.
    /// </summary>
    private static void SaveFromQueue()
    {
        if (saveQueue.Count == 0)
        {
            return;
        }
        SaveProfile(saveQueue.Dequeue());
    }


    /// <summary>
    /// Writes a profile document directly, bypassing the save queue and the isSaving flag. The
    /// callback runs on both success and failure.
    /// </summary>
    public static void TMP_SavePlayerProfile(Action callback)
    {
        LogModel m = new LogModel(
            playerData.facebookID,
            playerData.playerName,
            playerData.avatarURL,
            playerData.gamesCount,
            playerData.gamesWonCount,
            playerData.tournamentsWonCount
        , playerData.tournamentUnlockTime,
            playerData.practiceUnlockTime
        , playerData.subscriptionMagicOn
        , playerData.autoFlyToSuitEnabled
        , (int)badge,
        Tutorial.CurState,
            playerData.questsWindowWasOpened
        );

        SSingleton<MLabCalls>.I.UpdateDocument(MLabCalls.Collection.SKUsers, SingleScript<NetworkManager>.I.PlayFabId, JsonWrapper.SerializeObject(m),
            () =>
            {
                callback.Call();
            }, (err) =>
            {
                callback.Call();
            }, true);
    }

    /// <summary>
    /// Sends a copy of the profile. The magic, hints and free-unlock counters are nulled on the
    /// copy; their values are written by SendDeltaMagic, SendDeltaHints and the
    /// FreeTournamentUnlocks setter. Tutorial state is taken from the live Tutorial state, and
    /// world-tour progress is left out because SaveWT writes it.
    /// </summary>
    private static void Save()
    {
        isSaving = true;
        PlayerData profileToSave = playerData.Clone();

        profileToSave.magicCount = null;
        profileToSave.freeMagicCount = null;
        profileToSave.paidMagicCount = null;
        profileToSave.hintsCount = null;
        profileToSave.freeTournamentUnlocks = null;

        profileToSave.tutorialState = Tutorial.CurState;
        profileToSave.wtProgress = null;

        // SavingEnded runs only from this single completion callback, which is what releases the
        // queue.
        SingleScript<CloudScript>.I.SavePlayerProfile(profileToSave, () =>
        {
            SavingEnded();
        });
    }

    /// <summary>
    /// Both outcomes call SavingEnded, so a failed write still lets the next queued save run.
    /// </summary>
    private static void SaveWT()
    {
        isSaving = true;
        WTProgressModel m = new WTProgressModel(playerData.wtProgress);
        SSingleton<MLabCalls>.I.UpdateDocument(MLabCalls.Collection.SKUsers, SingleScript<NetworkManager>.I.PlayFabId, JsonWrapper.SerializeObject(m),
        () =>
        {
            SavingEnded();
            Debug.Log("SavePlayerProfileSuccess");
        }, (err) =>
        {
            SavingEnded();
            Debug.Log(err);
        }, true);
    }

    /// <summary>
    /// Writes only the quest container, ending the same way as SaveWT.
    /// </summary>
    private static void SaveQuestsToDB()
    {
        isSaving = true;
        ActiveQuestsModel m = new ActiveQuestsModel(playerData.activeQuests);
        SSingleton<MLabCalls>.I.UpdateDocument(MLabCalls.Collection.SKUsers, SingleScript<NetworkManager>.I.PlayFabId, JsonWrapper.SerializeObject(m),
        () =>
        {
            SavingEnded();
            Debug.Log("SavePlayerProfileSuccess");
        }, (err) =>
        {
            SavingEnded();
            Debug.Log(err);
        }, true);
    }

    private static void SavingEnded()
    {
        isSaving = false;
        SaveFromQueue();
    }

    #endregion

    public static void SetMagicSubscriptionStatus(bool isOn)
    {
    }

    /// <summary>
    /// Negative deltas spend free magic first and overflow into paid. For example, with free 2,
    /// paid 5 and delta -3: freeSpent grows by 2 and paidSpent by 1, the free delta gets -2 and the
    /// paid delta -1, paid becomes 4 and free 0. Positive deltas go to the pool chosen by paid.
    /// Each call raises the total and starts a send.
    /// </summary>
    public static void ChangeMagic(int delta, bool paid = false)
    {

        if (delta < 0)
        {
            if (playerData.freeMagicCount.Value < Mathf.Abs(delta))
            {
                freeMagicSpent += playerData.freeMagicCount.Value;
                paidMagicSpent += Mathf.Abs(delta) - playerData.freeMagicCount.Value;

                freeMagicDeltaToSend += -playerData.freeMagicCount.Value;
                paidMagicDeltaToSend += (playerData.freeMagicCount.Value - Mathf.Abs(delta));

                playerData.paidMagicCount += delta + playerData.freeMagicCount.Value;
                playerData.freeMagicCount = 0;
            }
            else
            {
                playerData.freeMagicCount += delta;
                freeMagicSpent += Mathf.Abs(delta);
                freeMagicDeltaToSend += delta;
            }
        }
        else if (paid)
        {
            playerData.paidMagicCount += delta;
            paidMagicDeltaToSend += delta;
        }
        else
        {
            playerData.freeMagicCount += delta;
            freeMagicDeltaToSend += delta;
        }

        magicCountChangedAction(Magic);

        SendDeltaMagic();
    }

    public static void ClearMagicSpent()
    {
        freeMagicSpent = 0;
        paidMagicSpent = 0;
    }

    /// <summary>
    /// Snapshots the pending deltas and keeps one request in flight. On success only the snapshot
    /// is subtracted, so changes made meanwhile stay pending and trigger another send. A failure
    /// clears the flag and calls this again at once with the whole pending amount.
    /// </summary>
    private static void SendDeltaMagic()
    {
        if (isSendingMagic) return;

        int curFreeDelta = freeMagicDeltaToSend;
        int curPaidDelta = paidMagicDeltaToSend;

        if (curFreeDelta == 0 && curPaidDelta == 0) return;

        Action success = () =>
        {
            freeMagicDeltaToSend -= curFreeDelta;
            paidMagicDeltaToSend -= curPaidDelta;
            isSendingMagic = false;
            if (freeMagicDeltaToSend != 0 || paidMagicDeltaToSend != 0)
                SendDeltaMagic();
        };
        Action fail = () =>
        {
            isSendingMagic = false;
            SendDeltaMagic();
        };

        isSendingMagic = true;

        SingleScript<CloudScript>.I.GetCurrentPlayerProfile(prof =>
        {
            // Applies the same legacy split as at load to the fetched profile. The legacy total
            // itself is then written as 0.
            if (prof.freeMagicCount == 0 && prof.paidMagicCount == 0 && prof.magicCount != 0)
            {
                if (prof.magicCount > 10)
                {
                    prof.freeMagicCount = 10;
                    prof.paidMagicCount = prof.magicCount - prof.freeMagicCount;
                }
                else
                {
                    prof.freeMagicCount = prof.magicCount;
                    prof.paidMagicCount = 0;
                }
            }


            int curFree = prof.freeMagicCount;
            int curPaid = prof.paidMagicCount;

            int curMagic = 0; //not supported

            // Applies the free delta to the server value and overflows a shortfall into paid; the
            // paid delta overflows into free the same way. For example, a server value of free 1
            // and paid 5 with a free delta of -2 gives paid 5 + (-2 + 1) = 4 and free 0. Both
            // results are then floored at 0.
            if (curFreeDelta < 0)
            {
                if (prof.freeMagicCount < Mathf.Abs(curFreeDelta))
                {
                    curPaid += curFreeDelta + prof.freeMagicCount;
                    curFree = 0;
                }
                else
                {
                    curFree += curFreeDelta;
                }
            }
            else
            {
                curFree += curFreeDelta;
            }

            if (curPaidDelta < 0)
            {
                if (prof.paidMagicCount < Mathf.Abs(curPaidDelta))
                {
                    curFree += curPaidDelta + prof.paidMagicCount;
                    curPaid = 0;
                }
                else
                {
                    curPaid += curPaidDelta;
                }
            }
            else
            {
                curPaid += curPaidDelta;
            }

            curPaid = Mathf.Max(0, curPaid);
            curFree = Mathf.Max(0, curFree);

            SSingleton<MLabCalls>.I.UpdateDocument(MLabCalls.Collection.SKUsers, SingleScript<NetworkManager>.I.PlayFabId, JsonWrapper.SerializeObject(new MLabMagicModel(curMagic, curFree, curPaid)),
            () =>
            {
                success();
            }, (err) =>
            {
                fail();
            }, true);
        }, () =>
        {
            fail();
        });
    }

    /// <summary>
    /// The local value is clamped to 0..25, but the unclamped delta is queued, and the server
    /// clamps its own value. For example, 24 + 3 gives 25 locally, and a server value of 24 also
    /// becomes 25.
    /// </summary>
    public static void ChangeHints(int delta)
    {
        Hints = Mathf.Clamp(Hints + delta, 0, MaxHintsCount);
        hintsDeltaToSend += delta;
        SendDeltaHints();
    }

    /// <summary>
    /// Uses the same single-flight snapshot, subtract-on-success and retry-on-failure scheme as
    /// SendDeltaMagic, for the hint count.
    /// </summary>
    private static void SendDeltaHints()
    {
        if (isSendingHints) return;

        int curDelta = hintsDeltaToSend;

        if (curDelta == 0) return;

        Action success = () =>
        {
            hintsDeltaToSend -= curDelta;
            isSendingHints = false;
            if (hintsDeltaToSend != 0)
                SendDeltaHints();
        };
        Action fail = () =>
        {
            isSendingHints = false;
            SendDeltaHints();
        };

        isSendingHints = true;

        SingleScript<CloudScript>.I.GetCurrentPlayerProfile(prof =>
        {
            int curVal = Mathf.Clamp(prof.hintsCount + curDelta, 0, MaxHintsCount);

            SSingleton<MLabCalls>.I.UpdateDocument(MLabCalls.Collection.SKUsers, SingleScript<NetworkManager>.I.PlayFabId, JsonWrapper.SerializeObject(new MLabHintsModel(curVal)), () =>
            {
                success();
            }, (err) =>
            {
                fail();
            }, true);
        }, () =>
        {
            fail();
        });
    }

    /// <summary>
    /// Gifts hints to self in chunks of at most 25. For example, 60 is sent as 25, 25 and 10.
    /// Messages are refreshed afterwards; a non-positive amount sends no gift but still refreshes.
    /// </summary>
    public static void AddHints(int amount)
    {
        while (amount > 0)
        {
            int curDelta = Mathf.Min(MaxHintsCount, amount);

            MessagesManager.SendSelfGift(MessagesManager.ContentType.Hints, curDelta, false);
            amount -= curDelta;
        }

        MessagesManager.GetMessages(null, null, false);
    }
}
