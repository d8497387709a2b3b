/*
 * Chooses a game type and passes the resulting GameSettings to the callback given to ProvideGame.
 * ProvideGame stores the star flag and callback in shared static fields. It then either goes
 * straight to the solo choice or asks a cloud script whether PvP may start. In the PvP path, room
 * creation starts a timeout: an opponent connecting first yields a PvP game, while expiry
 * disconnects and falls back to the solo choice. A new ProvideGame call overwrites the stored flag
 * and callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class GameTypeProvider
{
    private static IEnumerator photonWaitForOpponentCor = null;
    private static bool starGame;
    public static void ProvideGame(bool star, Action<GameSettings> action, bool checkPvP = true)
    {
        starGame = star;
        chosenAction = action;
        if (!checkPvP)
        {
            ChooseSoloGameType();
        }
        else
        {
            PlayfabCallsProvider.ExecuteCloudScript(PlayfabCallsProvider.CloudScriptFunction.getCanStartPvP, null, CheckForPvP, ChooseSoloGameType);
        }
    }
    private static void CheckForPvP(object obj)
    {
        // A null or false result means PvP is not allowed.
        if ((obj != null) && ((bool)obj))
        {
            ChoosePvPGameType();
        }
        else
        {
            ChooseSoloGameType();
        }
    }
    private static void ChooseSoloGameType()
    {
        var randomValue = UnityEngine.Random.Range(0f, 1f);
        // Example: with a chance of 0.3, a roll of 0.25 marks a repeater game.
        var isRepeaterGame = (randomValue <= PlayfabTitleData.Settings.RepeaterGameChance);

        // Non-star repeater games skip PopGame entirely. Speed is halved while the tutorial is at
        // or before StarterPack.
        if (!starGame && isRepeaterGame)
        {
            chosenAction(new GameSettings { type = GameType.Solo, speedModifyer = Tutorial.CurState <= Tutorial.State.StarterPack ? 0.5f : 1f });
            return;
        }

        SingleScript<DataManager>.I.PopGame(
            starGame, 
            popResult =>
            {
                // With no stored game to pop, a plain solo game is played.
                if (popResult.isNullGame)
                {
                    chosenAction(new GameSettings { type = GameType.Solo });
                }
                else if (Tutorial.CurState < Tutorial.State.StarterPack || (starGame && isRepeaterGame))
                {
                    chosenAction(new GameSettings { type = GameType.Solo, writtenGame = popResult, speedModifyer = Tutorial.CurState <= Tutorial.State.StarterPack ? 0.5f : 1f });
                }
                else
                {
                    // Past the tutorial, and unless this is a star repeater game, the popped game
                    // is played as PvC.
                    chosenAction(new GameSettings { type = GameType.PvC, writtenGame = popResult });
                }
            });
    }
    private static void ChoosePvPGameType()
    {
        // Handlers are attached before connecting so no event fired during the connection is
        // missed.
        PhotonEventsReceiver.playersConnectedAction += PlayersConnectedPhotonEventCallback;
        PhotonEventsReceiver.roomCreatedAction += PhotonRoomCreatedCallback;
        SingleScript<NetworkManager>.I.PhotonConnectToServer();
    }
    private static void PhotonRoomCreatedCallback(object obj)
    {
        // Detaching keeps a later room event from restarting the timer. Any earlier timer is
        // stopped before a new one starts.
        PhotonEventsReceiver.roomCreatedAction -= PhotonRoomCreatedCallback;
        StopPhotonWaitForOpponentCor();
        photonWaitForOpponentCor = DeferredRun.GetRun(PlayfabTitleData.Settings.PhotonWaitForOpponentTimeout, PhotonWaitForOpponentTimedOut);
    }
    private static void PhotonWaitForOpponentTimedOut()
    {
        // Both handlers are removed so a late opponent cannot also invoke the callback after the
        // solo choice is made.
        PhotonEventsReceiver.playersConnectedAction -= PlayersConnectedPhotonEventCallback;
        PhotonEventsReceiver.roomCreatedAction -= PhotonRoomCreatedCallback;
        StopPhotonWaitForOpponentCor();
        SingleScript<NetworkManager>.I.DisconnectFromPhoton();
        ChooseSoloGameType();
    }
    private static void StopPhotonWaitForOpponentCor()
    {
        if (photonWaitForOpponentCor != null)
        {
            DeferredRun.StopTheRun(photonWaitForOpponentCor);
            photonWaitForOpponentCor = null;
        }
    }
    private static void PlayersConnectedPhotonEventCallback(object obj)
    {
        PhotonEventsReceiver.playersConnectedAction -= PlayersConnectedPhotonEventCallback;
        PhotonEventsReceiver.roomCreatedAction -= PhotonRoomCreatedCallback;
        StopPhotonWaitForOpponentCor();
        chosenAction(new GameSettings { type = GameType.PvP });
    }
    /// <summary>
    /// The no-op default keeps a call before ProvideGame from failing on null.
    /// </summary>
    private static Action<GameSettings> chosenAction = (GameSettings settings) => { };
}
