/*
 * A leaderboard row that shows one of four layouts, chosen through the typeLayouts map by the Init
 * methods. InitPlayer fills in the rank and builds an avatar from the entry; when the entry has a
 * URL the picture loads in the background, and otherwise or on failure the default avatar is used.
 * InitInvite picks the invite or login layout from the Facebook login state, and Btn_Login runs it
 * again after logging in.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    [Serializable]
    public class UITypeLayout : SerializableDictionary<Type, GameObject> { }
    
    public enum Type
    {
        Player,
        Arrows,
        Invite,
        Login
    }

    public UITypeLayout typeLayouts;
    public Image bg;
    public GameObject avaPrefab;
    public UIAvatar avatar;
    public RectTransform avaPlace;
    public TMPro.TextMeshProUGUI lbl_rank;
    /// <summary>
    /// Kept in step with the visible layout; LeaderboardsScreenUI reads it together with info to
    /// find the current player's row.
    /// </summary>
    public Type type;
    public LeaderboardsManager.LeaderboardEntry info;

    public void InitPlayer(LeaderboardsManager.LeaderboardEntry info)
    {
        type = Type.Player;
        EnableLayout(Type.Player);
        this.info = info;

        lbl_rank.text = info.rank.ToString();

        UIAvatarModel model = new UIAvatarModel();
        model.badge = info.Badge;
        model.name = info.name;
        model.score = info.score;

        // The avatar is cloned under avaPlace and reset to unit scale and zero local position, so
        // the prefab's own transform does not offset it.
        avatar = Instantiate(avaPrefab, avaPlace).GetComponent<UIAvatar>();
        avatar.gameObject.SetActive(true);
        avatar.transform.localScale = Vector3.one;
        avatar.transform.localPosition = Vector3.zero;
        avatar.SetPlayer(model);
        avatar.SetType(UIAvatar.UIAvatarType.Leaderboard);
        if (!string.IsNullOrEmpty(info.avatarUrl))
        {
            avatar.SetWaitingActive(true);
            // The callbacks can run after this row is destroyed, which Unity's overloaded null
            // check detects, and both then return. Success hides the waiting indicator and sets
            // the loaded sprite; failure sets the default sprite.
            SSingleton<ImagesLoader>.I.LoadImage(info.avatarUrl, (Sprite sprite) =>
            {
                if (this == null)
                    return;

                avatar.SetWaitingActive(false);
                model.avatarSprite = sprite;
                avatar.SetPlayer(model);
            }, () =>
            {
                if (this == null)
                    return;

                model.avatarSprite = DataManager.I.defaultAvatar;
                avatar.SetPlayer(model);
            });
        }
        else
        {
            model.avatarSprite = DataManager.I.defaultAvatar;
            avatar.SetPlayer(model);
        }
    }

    public void InitArrows()
    {
        type = Type.Arrows;
        EnableLayout(Type.Arrows);
    }

    public void InitInvite()
    {
        if (SSingleton<FBManager>.I.IsLoggedIn)
        {
            type = Type.Invite;
            EnableLayout(Type.Invite);
        }
        else
        {
            type = Type.Login;
            EnableLayout(Type.Login);
        }
    }

    /// <summary>
    /// Turns on the requested layout and turns off every other key; a type missing from the map
    /// leaves all layouts hidden.
    /// </summary>
    void EnableLayout(Type type)
    {
        if (typeLayouts.ContainsKey(type))
            typeLayouts[type].SetActive(true);

        foreach (var layoutType in typeLayouts.Keys)
        {
            if (layoutType != type) typeLayouts[layoutType].SetActive(false);
        }
    }

    public void Btn_Invite()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        SSingleton<FBManager>.I.InviteFriends(null);
    }

    public void Btn_Login()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        // Login receives this action as both its first and third argument, so either path switches
        // the row layout and logs into NetworkManager with the Facebook id.
        Action success = () =>
        {
            InitInvite();
            SingleScript<NetworkManager>.I.LoginWithFacebookId();
        };
        SSingleton<FBManager>.I.Init(() =>
        {
            SSingleton<FBManager>.I.Login(success, null, success);
        }, null);
    }
}
