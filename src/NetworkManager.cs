/*
 * Logs the player into PlayFab and runs Photon matchmaking for two-player rooms. Start routes
 * Photon events to PhotonEventsReceiver, hooks profile events to PlayfabUserDataManager and to a
 * connection-failure popup, starts Facebook if an id was saved, then logs in with the device GUID.
 * After a successful login it fetches title data, and only then requests messages, leaderboards
 * and the player profile. The Photon callbacks join a random room or create a two-seat one. They
 * report room creation and the second player's arrival through PhotonEventsReceiver actions.
 */
using Facebook.Unity;
using Photon.Pun;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class NetworkManager : SingleScript<NetworkManager>, IPunCallbacks
{
    /// <summary>
    /// Photon keeps clients that connect with different game version strings apart.
    /// </summary>
    const string PhotonGameVersion = "1";

    /// <summary>
    /// Static, so other code can read it without the instance; it is true only after a login that
    /// created the account.
    /// </summary>
    public static bool isNewAccount;

    public string PlayFabId { get; private set; }

    void Start()
    {
        PhotonNetwork.OnEventCall = PhotonEventsReceiver.OnEvent;
        // The profile events are static and outlive this component, so removing each handler
        // before adding it keeps exactly one subscription if Start runs again.
        PlayerProfile.playerProfileLoadErrorAction -= ConnectionFailed;
        PlayerProfile.playerProfileLoadErrorAction += ConnectionFailed;
        PlayerProfile.playerProfileLoadedAction -= PlayfabUserDataManager.CheckPlayerDisplayName;
        PlayerProfile.playerProfileLoadedAction += PlayfabUserDataManager.CheckPlayerDisplayName;
        PlayerProfile.playerNameChangedAction -= PlayfabUserDataManager.UpdateDisplayName;
        PlayerProfile.playerNameChangedAction += PlayfabUserDataManager.UpdateDisplayName;
        PlayerProfile.avatarUrlChangedAction -= PlayfabUserDataManager.UpdateAvatarUrl;
        PlayerProfile.avatarUrlChangedAction += PlayfabUserDataManager.UpdateAvatarUrl;
        // Facebook init runs with no callbacks, alongside the GUID login.
        if (FBManager.HaveSavedFBId)
            FBManager.I.Init(null, null);
        Login();
    }

    public void Login()
    {
        // CreateAccount makes the account on the first login, and GetPlayerGuid returns the same
        // stored GUID each time, so a device keeps mapping to one account.
        var request = new LoginWithCustomIDRequest { CustomId = SaveManager.GetPlayerGuid(), CreateAccount = true };
        PlayFabClientAPI.LoginWithCustomID(request, result =>
        {
            PlayFabId = result.PlayFabId;
            isNewAccount = result.NewlyCreated;
            // Title data is loaded into PlayfabTitleData before the other loads are started; a
            // failure here also goes to LoginFailed.
            PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), titleData =>
            {
                PlayfabTitleData.Init(titleData.Data);
                MessagesManager.TryGetMessages();
                LeaderboardsManager.TryGetLeaderboards();
                PlayerProfile.InitPlayerProfile();
            }, LoginFailed);
        }, LoginFailed);
    }

    public void LoginWithFacebookId()
    {
        // Needs a current Facebook access token, so call this only after a Facebook login has
        // completed.
        var request = new LoginWithFacebookRequest { AccessToken = AccessToken.CurrentAccessToken.TokenString, CreateAccount = true };
        PlayFabClientAPI.LoginWithFacebook(request, result =>
        {
            PlayFabId = result.PlayFabId;
            // One-shot handler: UpdateFacebookProfile unsubscribes itself when the profile
            // arrives.
            PlayerProfile.playerProfileGot += UpdateFacebookProfile;
            PlayerProfile.InitPlayerProfile();
        }, LoginFailed);
    }

    void UpdateFacebookProfile()
    {
        PlayerProfile.playerProfileGot -= UpdateFacebookProfile;
        FBManager.I.UpdateUserProfile();
    }

    void LoginFailed(PlayFabError error)
    {
        Debug.LogError(error.GenerateErrorReport());
        ConnectionFailed();
    }

    static void ConnectionFailed()
    {
        Popup.ShowPopup(PopupType.ConnectionFailed, null);
    }

    #region Photon
    public void PhotonConnectToServer()
    {
        PhotonNetwork.ConnectUsingSettings(PhotonGameVersion);
    }

    public void DisconnectFromPhoton()
    {
        PhotonNetwork.Disconnect();
    }

    public void OnConnectedToMaster()
    {
        PhotonNetwork.JoinRandomRoom();
    }

    /// <summary>
    /// No open room to join: create one with no name and two seats, so the next player's random
    /// join can land in it.
    /// </summary>
    public void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        PhotonNetwork.CreateRoom(null, new RoomOptions { MaxPlayers = 2 });
    }

    public void OnCreatedRoom()
    {
        PhotonEventsReceiver.roomCreatedAction(null);
    }

    /// <summary>
    /// The room creator waits for OnPhotonPlayerConnected, while the joiner reports at once with
    /// null because the other player is already there.
    /// </summary>
    public void OnJoinedRoom()
    {
        if (!PhotonNetwork.player.IsMasterClient)
            PhotonEventsReceiver.playersConnectedAction(null);
    }

    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        PhotonEventsReceiver.playersConnectedAction(newPlayer);
    }
    #endregion
}
