/*
 * Runs a bracket of the player and seven opponents over repeated activations. An activation
 * parameter of true starts a tournament at the quarter-final; false advances one stage. Each
 * playing stage requests game settings, waits until the avatars are ready, counts down and opens
 * the game against the player's partner in the current pair. TournamentPair holds two AvatarPath
 * slots and advances one of them: always the player's slot when the player is in it, otherwise a
 * random one. A lost connection closes the screen and stops its coroutines.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Two bracket slots. The quarter-final pairs come from the inspector list; pairs for later rounds
/// are built from the paths returned by GoNext.
/// </summary>
[Serializable]
public class TournamentPair
{
    public AvatarPath first;
    public AvatarPath second;

    public TournamentPair()
    {
    }

    public void InitPair(Transform ava1, Transform ava2)
    {
        first.Init(ava1);
        second.Init(ava2);
    }

    /// <summary>
    /// Picks the advancing slot with 50/50 odds, starts its move with the given timeout and returns
    /// it; readyAction is passed on to GoFurther.
    /// </summary>
    public AvatarPath GoNext(float timeout, Action readyAction)
    {
        if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
        {
            first.GoFurther(timeout, readyAction);
            return first;
        }
         
        second.GoFurther(timeout, readyAction);
        return second;
    }

    /// <summary>
    /// A slot holding ava always advances with zero timeout; a pair without ava falls back to the
    /// random pick.
    /// </summary>
    public AvatarPath GoNext(Transform ava, float timeout, Action readyAction)
    {
        if (first.Avatar == ava)
        {
            first.GoFurther(0f, readyAction);
            return first;
        }

        if (second.Avatar == ava)
        {
            second.GoFurther(0f, readyAction);
            return second;
        }

        return GoNext(timeout, readyAction);
    }

    /// <summary>
    /// Returns the avatar that shares the pair with ava, or null when ava is in neither slot.
    /// </summary>
    public Transform GetOther(Transform ava)
    {
        if (first.Avatar == ava)
        {
            return second.Avatar;
        }

        if (second.Avatar == ava)
        {
            return first.Avatar;
        }

        return null;
    }
}

public class TournamentScreenUI : ScreenUI
{
    [SerializeField] private GameObject playerPrefab;
    [SerializeField] private CountdownText countdown;
    /// <summary>
    /// Sized for four pairs: the seven opponents plus the player fill exactly four, and the Semi
    /// case expects four ready callbacks.
    /// </summary>
    [SerializeField] private List<TournamentPair> avatarPairs_quater;
    [SerializeField] private Transform avatarsParent;
    [SerializeField] private List<GameObject> semiRoads;
    [SerializeField] private List<GameObject> finalRoads;
    [SerializeField] private Animation cupAnimation;
    [SerializeField] private GameObject glow;
    [SerializeField] private TextMeshProUGUI cityName;
    [SerializeField] private List<GameObject> activeStars;
    private UIAvatar player;
    private List<UIAvatar> opponents = new List<UIAvatar>();
    private TournamentStage currentStage;
    private List<TournamentPair> avatarPairs_semi = new List<TournamentPair>();
    /// <summary>
    /// Gate polled by the countdown in GameGot. It is reset on activation and set once every avatar
    /// of the stage has moved or loaded.
    /// </summary>
    bool opponentsReady;
    GameSettings gameSettings;
    /// <summary>
    /// Pair holding the player in the current round; StartGame takes the opponent from it.
    /// </summary>
    TournamentPair playerPair;

    /// <summary>
    /// Recreated as three false flags at the start of every tournament.
    /// </summary>
    public static bool[] stars;
    List<Coroutine> screenCoroutines = new List<Coroutine>();

    /// <summary>
    /// Creates the player avatar and seven opponents, all at 85% scale under avatarsParent;
    /// InitTournament reuses these objects for each tournament.
    /// </summary>
    protected override void InitScreen()
    {
        base.InitScreen();
        DeactivateScreen();

        var avatar = Instantiate(playerPrefab, avatarsParent);
        player = avatar.GetComponent<UIAvatar>();
        player.transform.localScale = new Vector3(0.85f, 0.85f, 1);
        player.SetType(UIAvatar.UIAvatarType.Tournament);

        for (int i = 0; i < 7; i++)
        {
            var opp = Instantiate(playerPrefab, avatarsParent);
            var uiOpp = opp.GetComponent<UIAvatar>();
            uiOpp.transform.localScale = new Vector3(0.85f, 0.85f, 1);
            uiOpp.SetType(UIAvatar.UIAvatarType.Tournament);
            opponents.Add(uiOpp);
        }
    }

    public override void ActivateScreen(object param)
    {
        base.ActivateScreen(param);

        opponentsReady = false;
        countdown.SetText(string.Empty);
        glow.SetActive(false);
        screenCoroutines.Clear();

        // Added on every activation; removed in Close, in StartGame and at the Won stage.
        SingleScript<Pinger>.I.connectionLostAction += Close;
        
        cupAnimation.gameObject.SetActive(true);
        cityName.gameObject.SetActive(true);

        cityName.text = Localization.Value(WTConfigProvider.I.countries[PlayerProfile.curCountryNum].cities[PlayerProfile.curCityNum].cityName);

        // Requires PlayerProfile.tournamentStars to have at least as many entries as activeStars.
        for (var i = 0; i < activeStars.Count; i++)
        {
            activeStars[i].SetActive(PlayerProfile.tournamentStars[i]);
        }

        // The parameter must be a bool, since this cast throws on null or any other type.
        if ((bool)param)
        {
            InitTournament();
        }
        else
        {
            // Moves to the next stage in enum order: Quater, Semi, Final, then Won.
            currentStage++;

            int readyCount = 0;
            int pairsCount = 0;

            // Counter shared by the GoNext callbacks of this stage; the countdown is released when
            // readyCount reaches pairsCount.
            void ReadyAction()
            {
                readyCount++;

                if (readyCount == pairsCount)
                {
                    opponentsReady = true;
                }
            }

            switch (currentStage)
            {
                case TournamentStage.Semi:
                    semiRoads.ForEach(o => o.SetActive(true));

                    GameTypeProvider.ProvideGame(CheckForGuaranteedStar(), GameGot);

                    pairsCount = 4;

                    // Merges quarter pairs two at a time: the winners of pairs 0 and 1 form semi
                    // pair 0, and those of pairs 2 and 3 form semi pair 1. That makes four GoNext
                    // calls, each with a random timeout in -5..5.
                    for (int i = 0; i < avatarPairs_quater.Count; i += 2)
                    {
                        TournamentPair pair = new TournamentPair();
                        pair.first = avatarPairs_quater[i].GoNext(player.transform, UnityEngine.Random.Range(-5f, 5f), ReadyAction);
                        pair.second = avatarPairs_quater[i + 1].GoNext(player.transform, UnityEngine.Random.Range(-5f, 5f), ReadyAction);

                        avatarPairs_semi.Add(pair);

                        // GoNext always advances the player, so the new pair built from the
                        // player's old pair becomes playerPair.
                        if (avatarPairs_quater[i] == playerPair || avatarPairs_quater[i + 1] == playerPair)
                        {
                            playerPair = pair;
                        }
                    }

                    break;
                case TournamentStage.Final:
                    finalRoads.ForEach(o => o.SetActive(true));

                    GameTypeProvider.ProvideGame(CheckForGuaranteedStar(), GameGot);

                    // One callback per semi pair. playerPair is set unconditionally, since one
                    // semi pair always holds the player.
                    pairsCount = 2;

                    TournamentPair pair2 = new TournamentPair();
                    pair2.first = avatarPairs_semi[0].GoNext(player.transform, UnityEngine.Random.Range(-5f, 5f), ReadyAction);
                    pair2.second = avatarPairs_semi[1].GoNext(player.transform, UnityEngine.Random.Range(-5f, 5f), ReadyAction);

                    playerPair = pair2;

                    break;
                // No game is requested at this stage. The cup animation plays if its object is
                // active; otherwise the won popup opens after two seconds.
                case TournamentStage.Won:
                    SingleScript<Pinger>.I.connectionLostAction -= Close;
                    SoundController.PlaySound(AudioClipName.cards_win_tournament);
                    glow.SetActive(true);
                    if (cupAnimation.gameObject.activeInHierarchy)
                        cupAnimation.Play();
                    else
                        DeferredRun.Run(2f, OpenTournamentWonPopup);

                    break;
            }
        }
    }

    /// <summary>
    /// Returns true only for a city not played before. It is then true for the first country's
    /// first city at Quater or Semi, for its second city at Quater or Final, or when a random roll
    /// falls below the country's StarChanceForCountries entry. Example: country 0, city 1 at Semi
    /// has no guarantee, so the result depends on the roll.
    /// </summary>
    bool CheckForGuaranteedStar()
    {
        bool cityFirstTime = !PlayerProfile.CurCityPlayedBefore;
        bool firstCountry = PlayerProfile.curCountryNum == 0;
        bool firstCity = PlayerProfile.curCityNum == 0;
        bool secondCity = PlayerProfile.curCityNum == 1;
        bool stageIs64 = currentStage == TournamentStage.Quater || currentStage == TournamentStage.Semi;
        bool stageIs32 = currentStage == TournamentStage.Quater || currentStage == TournamentStage.Final;
        return cityFirstTime && 
            (firstCountry && firstCity && stageIs64 ||
                        firstCountry && secondCity && stageIs32 
            || 
            UnityEngine.Random.Range(0f, 1f) < PlayfabTitleData.Settings.StarChanceForCountries[PlayerProfile.curCountryNum]);
    }

    /// <summary>
    /// Lets the tutorial show its after-win step first, with the popup as the continuation;
    /// otherwise shows the TournamentWon popup with the last game settings.
    /// </summary>
    public void OpenTournamentWonPopup()
    {
        Action showWonPopup = delegate
        {
            Popup.ShowPopup(PopupType.TournamentWon, gameSettings);
        };
        if(Tutorial.TryShowAfterTournamentWon(showWonPopup))
        {
            return;
        }
        showWonPopup();
    }

    /// <summary>
    /// Resets the stars, points, roads, semi pairs, stage and cup. It then seats the player in a
    /// random quarter pair on a random side, fills the other seven seats with opponents in order,
    /// requests the first game and loads seven opponent profiles.
    /// </summary>
    void InitTournament()
    {
        stars = new bool[3];
        PlayerProfile.curTournamentPoints = 0;
        PlayerProfile.LockTournament();

        finalRoads.ForEach(o => o.SetActive(false));
        semiRoads.ForEach(o => o.SetActive(false));

        avatarPairs_semi.Clear();
        currentStage = TournamentStage.Quater;

        // Stopping, rewinding and sampling at time 0 return the cup to its first frame.
        cupAnimation.Stop();
        cupAnimation.Rewind();
        cupAnimation.clip.SampleAnimation(cupAnimation.gameObject, 0f);
        cupAnimation.Sample();

        player.gameObject.SetActive(true);

        opponents.ForEach(o =>
        {
            o.gameObject.SetActive(true);
            o.StartFinding();
        });

        // oppPrevPlayerIndex ends at the last opponent seated before the player. Player in pair 1
        // on the left: opponents 0 and 1 fill pair 0, so the value is 1. On the right, the partner
        // takes index 2 first, so the value is 2. Pair 0 on the left gives -1.
        int playerPairIndex = UnityEngine.Random.Range(0, avatarPairs_quater.Count);
        int oppIndex = 0;
        int oppPrevPlayerIndex = 0;


        for (int i = 0; i < avatarPairs_quater.Count; i++)
        {
            Transform ava1;
            Transform ava2;

            if (i == playerPairIndex)
            {
                if (UnityEngine.Random.Range(0, 1f) < 0.5f)
                {
                    ava1 = player.transform;
                    oppPrevPlayerIndex = oppIndex - 1;
                    ava2 = opponents[oppIndex++].transform;
                }
                else
                {
                    ava1 = opponents[oppIndex++].transform;
                    ava2 = player.transform;
                    oppPrevPlayerIndex = oppIndex - 1;
                }
                playerPair = avatarPairs_quater[i];
            }
            else
            {
                ava1 = opponents[oppIndex++].transform;
                ava2 = opponents[oppIndex++].transform;
            }

            avatarPairs_quater[i].InitPair(ava1, ava2);
        }

        GameTypeProvider.ProvideGame(CheckForGuaranteedStar(), GameGot);

        player.SetPlayer(PlayerProfile.PlayerAvatarModel, true);

        // Opponents up to oppPrevPlayerIndex appear at once. Later ones wait aggr, which starts at
        // a random 0..1 and grows by another 0..1 for each opponent, so they appear one after
        // another. opps needs at least seven entries, and opponentsReady is set after all seven.
        Action<List<UIAvatarModel>> onOpponentsLoaded = (opps) =>
        {
            float aggr = UnityEngine.Random.Range(0, 1f);
            int readyCount = 0;

            for (int i = 0; i < opponents.Count; i++)
            {
                // Copies the loop variable so that each deferred callback keeps its own index.
                int index = i;
                screenCoroutines.Add(DeferredRun.Run(i > oppPrevPlayerIndex ? aggr : 0,
                    () =>
                    {
                        // Opponents take the player's own badge, replacing the loaded one.
                        opps[index].badge = PlayerProfile.Badge;
                        if (opps[index].avatarSprite == AvatarSpritesContainer.I.avatars[0])
                        {
                            opps[index].avatarSprite = AvatarSpritesContainer.I.avatars[UnityEngine.Random.Range(1, AvatarSpritesContainer.I.avatars.Length)];
                        }
                        opponents[index].SetPlayer(opps[index]);
                        readyCount++;
                        if (readyCount == 7)
                        {
                            opponentsReady = true;
                        }
                    }
                ));
                aggr += UnityEngine.Random.Range(0, 1f);
            }
        };

        DataManager.I.PopOpponents(7, onOpponentsLoaded);
        QuestsManager.HandleTournamentPlayed();
    }

    /// <summary>
    /// Stores the settings and, once opponentsReady, plays the countdown sound and counts down from
    /// 3. StartGame reads the opponent from playerPair when the countdown ends, marks a tournament
    /// game at the current stage, drops the connection-loss handler and opens the game screen.
    /// </summary>
    void GameGot(GameSettings settings)
    {
        gameSettings = settings;

        void StartGame()
        {
            gameSettings.opponentModel = playerPair.GetOther(player.transform).GetComponent<UIAvatar>().Model;
            gameSettings.isTournament = true;
            gameSettings.tournamentStage = currentStage;

            SingleScript<Pinger>.I.connectionLostAction -= Close;

            ChangeScreen(ScreenType.Game, gameSettings);
        }

        screenCoroutines.Add(DeferredRun.Run(() => { return opponentsReady; }, () =>
        {
            SoundController.PlaySound(AudioClipName.cards_cowntdown);
            screenCoroutines.Add(countdown.StartCountdown(3, Localization.Value("tournament_screen.go"), StartGame, true));
        }));
    }

    /// <summary>
    /// Stops this behaviour's coroutines, returns to Start, then stops each tracked coroutine by
    /// its handle and empties the list.
    /// </summary>
    void Close()
    {
        StopAllCoroutines();
        ChangeScreen(ScreenType.Start);
        SingleScript<Pinger>.I.connectionLostAction -= Close;

        foreach (var c in screenCoroutines)
        {
            if (c != null)
            {
                StopCoroutine(c);
            }
        }

        screenCoroutines.Clear();
    }
}
