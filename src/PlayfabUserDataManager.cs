using PlayFab;
using PlayFab.ClientModels;

public static class PlayfabUserDataManager
{
    public static void CheckPlayerDisplayName()
    {
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), result =>
        {
            string name = PlayerProfile.PlayerName;
            if (result.AccountInfo.TitleInfo.DisplayName == name)
            {
                return;
            }
            PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name }, null, null);
        }, null);
    }
}
