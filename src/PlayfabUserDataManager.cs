/*
 * Keeps PlayFab's display name and avatar URL in line with the local player profile.
 * CheckPlayerDisplayName compares them once the profile has loaded. The Update methods push new
 * values with no callbacks.
 */
using PlayFab;
using PlayFab.ClientModels;

public static class PlayfabUserDataManager
{
    public static void CheckPlayerDisplayName()
    {
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), result =>
        {
            // The avatar is checked first, so it is still pushed when the name already matches and
            // the method returns early.
            if (result.AccountInfo.TitleInfo.AvatarUrl != PlayerProfile.AvatarUrl)
                UpdateAvatarUrl(PlayerProfile.AvatarUrl);
            string name = PlayerProfile.PlayerName;
            if (result.AccountInfo.TitleInfo.DisplayName == name)
            {
                return;
            }
            UpdateDisplayName(name);
        }, null);
    }

    // The boards show PlayFab's display name and avatar: the profile's, as they change.
    public static void UpdateDisplayName(string name)
    {
        PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name }, null, null);
    }

    public static void UpdateAvatarUrl(string url)
    {
        PlayFabClientAPI.UpdateAvatarUrl(new UpdateAvatarUrlRequest { ImageUrl = url }, null, null);
    }
}
