/*
 * Runs practice matchmaking. It shows the player and a searching opponent slot, requests game
 * settings with no guaranteed star, and pops one opponent profile. A PvP result starts the 3-count
 * countdown at once. Otherwise FakeMatchmakingDelay waits out a random minimum of 2 to 4 seconds
 * and for the settings to arrive, then reveals the opponent and starts. A lost connection returns
 * to Start and stops the tracked coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrainingScreenUI : ScreenUI
{
    [SerializeField] private GameObject playerPrefab;
    [SerializeField] private Transform playerAvaPlace, opponentAvaPlace;
    [SerializeField] private GameObject opponentWaitObject;
    private UIAvatar player, opponent;
    [SerializeField] private CountdownText countdown;
    /// <summary>
    /// Earliest real time at which the opponent may be revealed.
    /// </summary>
    float startTime;
    bool opponentProfileGot;
    bool gameTypeProvided;
    GameSettings settings;
    Coroutine fakeWaitCoroutine;

    List<Coroutine> screenCoroutines = new List<Coroutine>();

    protected override void InitScreen()
    {
        base.InitScreen();
        DeactivateScreen();

        
        var pl = Instantiate(playerPrefab, playerAvaPlace);
        player = pl.GetComponent<UIAvatar>();
        player.SetType(UIAvatar.UIAvatarType.Training);
        

        var op = Instantiate(playerPrefab, opponentAvaPlace);
        opponent = op.GetComponent<UIAvatar>();
        opponent.SetType(UIAvatar.UIAvatarType.Training);
    }

    public override void ActivateScreen(object param)
    {
        base.ActivateScreen(param);

        SingleScript<Pinger>.I.connectionLostAction += Close;

        screenCoroutines.Clear();

        // The integer overload of Random.Range excludes 5, so the minimum wait is 2, 3 or 4 whole
        // seconds.
        startTime = Time.realtimeSinceStartup + UnityEngine.Random.Range(2, 5);
        opponentProfileGot = false;
        gameTypeProvided = false;

        player.SetPlayer(PlayerProfile.PlayerAvatarModel, true);

        countdown.SetText(string.Empty);
        opponentWaitObject.SetActive(true);
        opponent.StartFinding();

        GameTypeProvider.ProvideGame(false, GameGot);
        PlayerProfile.LockPractice();

        DataManager.I.PopOpponents(1, (opp) =>
        {
            opponentProfileGot = true;

            // Replaces the default avatars[0] sprite with a random other one.
            if (opp[0].avatarSprite == AvatarSpritesContainer.I.avatars[0])
            {
                opp[0].avatarSprite = AvatarSpritesContainer.I.avatars[UnityEngine.Random.Range(1, AvatarSpritesContainer.I.avatars.Length)];
            }

            screenCoroutines.Add(StartCoroutine(FakeMatchmakingDelay(opp[0])));
        });
    }

    /// <summary>
    /// A PvP result starts the countdown right away, without waiting for the matchmaking delay.
    /// </summary>
    void GameGot(GameSettings settings)
    {
        gameTypeProvided = true;
        this.settings = settings;

        if (this.settings.type == GameType.PvP)
        {
            if (fakeWaitCoroutine != null)
            {
                StopCoroutine(fakeWaitCoroutine);
            }

            StartGame();
        }
    }

    /// <summary>
    /// Waits out what is left of the minimum, then checks every frame until the settings arrive,
    /// before revealing the opponent.
    /// </summary>
    IEnumerator FakeMatchmakingDelay(UIAvatarModel model)
    {
        if (Time.realtimeSinceStartup < startTime)
        {
            yield return new WaitForSeconds(startTime - Time.realtimeSinceStartup);
        }

        while (!gameTypeProvided)
        {
            yield return null;
        }

        opponentWaitObject.SetActive(false);
        model.badge = PlayerProfile.Badge;
        opponent.SetPlayer(model);
        StartGame();
    }

    /// <summary>
    /// settings.opponentModel is read from the opponent avatar when the countdown ends, not when it
    /// starts.
    /// </summary>
    void StartGame()
    {
        Action startGame = delegate
        {
            settings.opponentModel = opponent.Model;
            settings.isTournament = false;

            SingleScript<Pinger>.I.connectionLostAction -= Close;
            
            ChangeScreen(ScreenType.Game, settings);
        };

        SoundController.PlaySound(AudioClipName.cards_cowntdown);
        screenCoroutines.Add(countdown.StartCountdown(3, Localization.Value("training_screen.go"), startGame, true));
    }

    /// <summary>
    /// Same teardown as the tournament screen: stop coroutines, drop the handler, go to Start.
    /// </summary>
    void Close()
    {
        StopAllCoroutines();
        SingleScript<Pinger>.I.connectionLostAction -= Close;
        ChangeScreen(ScreenType.Start);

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
