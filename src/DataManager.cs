/*
 * Fetches a random saved game and opponent profiles through CloudScript, then turns the profiles
 * into avatar models, loading every avatar image before it answers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataManager : SingleScript<DataManager>
{
    public Sprite defaultAvatar
    {
        get { return AvatarSpritesContainer.I.avatars[0]; }
    }

    public void Init()
    {
        CloudScriptSessionUserInfo.Reset();
    }

    public void PopGame(bool guaranteedStar, Action<PlayfabGamesSaver.PlayfabSavedGame> callback)
    {
        // The player's rating tier is passed as both the lower and the upper tier.
        int tier = PlayerProfile.RatingTier;
        SingleScript<CloudScript>.I.GetRandomGame(guaranteedStar, tier, tier,
            game => callback(new PlayfabGamesSaver.PlayfabSavedGame(game)),
            () => callback(new PlayfabGamesSaver.PlayfabSavedGame()));
    }

    public void PopOpponents(int count, Action<List<UIAvatarModel>> callback)
    {
        SingleScript<CloudScript>.I.GetOpponent(count,
            profiles => LoadAvatars(count, profiles, callback),
            () => LoadAvatars(count, null, callback));
    }

    private void LoadAvatars(int count, List<MLabProfile> profiles, Action<List<UIAvatarModel>> callback)
    {
        var models = new List<UIAvatarModel>();
        // Counts down as each avatar settles; the callback fires when it reaches zero, so with
        // count 0 it is never called.
        int waiting = count;
        Action loaded = () =>
        {
            if (--waiting == 0)
            {
                callback(models);
            }
        };

        for (int i = 0; i < count; i++)
        {
            MLabProfile profile = profiles != null && i < profiles.Count ? profiles[i] : null;
            var model = new UIAvatarModel
            {
                name = profile != null ? profile.playerName : "Player_" + UnityEngine.Random.Range(10000, 99999),
                badge = BadgeProvider.ProvideBadge(profile != null ? profile.tournamentsWonCount : 0),
                avatarSprite = defaultAvatar
            };
            models.Add(model);

            if (profile == null || string.IsNullOrEmpty(profile.avatarURL))
            {
                // With no URL the model counts as loaded at once and keeps the default sprite.
                loaded();
                continue;
            }
            // A failed load keeps the default sprite but still counts; models stay in index order
            // whatever order the loads finish in.
            SSingleton<ImagesLoader>.I.LoadImage(profile.avatarURL, sprite =>
            {
                model.avatarSprite = sprite;
                loaded();
            }, loaded);
        }
    }
}
