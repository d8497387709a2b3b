/*
 * Shows one row of a messenger list: a system gift, a gift from a player, or a Facebook invite or
 * login prompt. Each Init method picks its layout with EnableLayout, stores the MessageModel and
 * fills the shared label and icons. Selection is the active state of go_select, and IsSelected
 * raises event_SelectChanged only when that state actually flips. InitPlayer also builds an avatar
 * and fills it asynchronously, first from the player's visual info and then from a downloaded
 * image, falling back to the default avatar on any failure.
 */
using System;
using UnityEngine;

public class MessengerItem : MonoBehaviour
{
    [Serializable]
    public class UITypeLayout : SerializableDictionary<MessengerItem.Type, GameObject> { }

    public enum Type
    {
        Player,
        Invite,
        Login,
        System
    }

    /// <summary>
    /// Starts with an empty delegate, so raising the event with no subscribers does nothing.
    /// </summary>
    public event Action<MessengerItem> event_SelectChanged = delegate (MessengerItem a) { };

    public UITypeLayout typeLayouts;
    public Type type;
    public GameObject go_magic;
    public GameObject go_hints;
    public TMPro.TextMeshProUGUI lbl_msg;

    public MessagesManager.MessageModel info;

    /// <summary>
    /// Assigning the current value again still calls SetActive but raises no event; for example,
    /// setting true on a selected row notifies no listener.
    /// </summary>
    public bool IsSelected
    {
        get { return go_select.activeSelf; }
        set
        {
            bool changed = go_select.activeSelf != value;
            go_select.SetActive(value);
            if (changed && event_SelectChanged != null)
            {
                event_SelectChanged(this);
            }
        }
    }

    [SerializeField]
    public GameObject go_select;

    #region AVATAR VARS

    public GameObject avaPrefab;
    public UIAvatar avatar;
    public RectTransform avaPlace;
    public RectTransform toggle;

    #endregion

    /// <summary>
    /// The label shows the count plus a localized word for Magic or Hints; any other content type
    /// leaves both icons as they were and shows only the number.
    /// </summary>
    public void InitSystem(MessagesManager.MessageModel info)
    {
        type = Type.System;
        EnableLayout(Type.System);
        this.info = info;

        lbl_msg.text = info.count.ToString();

        if (info.contentType == MessagesManager.ContentType.Magic)
        {
            go_magic.SetActive(true);
            go_hints.SetActive(false);
            lbl_msg.text += " " + Localization.Value("messenger_screen.magic");
        }
        else if (info.contentType == MessagesManager.ContentType.Hints)
        {
            go_magic.SetActive(false);
            go_hints.SetActive(true);
            lbl_msg.text += " " + Localization.Value("messenger_screen.hints");
        }

        // Moves the shared toggle and label under the active layout so they stay visible when the
        // other layouts are turned off.
        toggle.SetParent(typeLayouts[Type.System].transform);
        lbl_msg.rectTransform.SetParent(typeLayouts[Type.System].transform);

        // MessengerScreenUI subscribes only after Init returns, so this initial selection does not
        // reach its handler.
        IsSelected = true;
    }

    /// <summary>
    /// Fills the label and icons the same way InitSystem does, then builds the sender's avatar.
    /// </summary>
    public void InitPlayer(MessagesManager.MessageModel info)
    {
        type = Type.Player;
        EnableLayout(Type.Player);
        this.info = info;

        lbl_msg.text = info.count.ToString();

        if (info.contentType == MessagesManager.ContentType.Magic)
        {
            go_magic.SetActive(true);
            go_hints.SetActive(false);
            lbl_msg.text += " " + Localization.Value("messenger_screen.magic");
        }
        else if (info.contentType == MessagesManager.ContentType.Hints)
        {
            go_magic.SetActive(false);
            go_hints.SetActive(true);
            lbl_msg.text += " " + Localization.Value("messenger_screen.hints");
        }

        toggle.SetParent(typeLayouts[Type.Player].transform);
        lbl_msg.rectTransform.SetParent(typeLayouts[Type.Player].transform);

        IsSelected = true;

        #region AVATAR

        // Removes the avatar from an earlier init so repeated calls leave a single avatar under
        // avaPlace.
        if (avatar != null)
        {
            Destroy(avatar.gameObject);
        }

        // This one model is filled in by the callbacks below and passed to SetPlayer again, so the
        // avatar first shows an empty model with the waiting indicator on.
        UIAvatarModel avaModel = new UIAvatarModel();
        avatar = Instantiate(avaPrefab, avaPlace).GetComponent<UIAvatar>();
        avatar.gameObject.SetActive(true);
        avatar.transform.localScale = Vector3.one;
        avatar.transform.localPosition = Vector3.zero;

        avatar.SetPlayer(avaModel);
        avatar.SetType(UIAvatar.UIAvatarType.Messenger);

        avatar.SetWaitingActive(true);

        MessagesManager.GetPlayerVisualInfo(info.from, 
            (visInfo) =>
            {
                // The callback can run after the row has been destroyed, for example when the list
                // is rebuilt; Unity's overloaded == treats a destroyed object as null, so the row
                // is not touched.
                if (this == null)
                    return;

                avaModel.badge = (BadgeType)visInfo.__badge;
                avaModel.name = visInfo.playerName;
                // With no URL the default avatar is used at once instead of downloading.
                if (!string.IsNullOrEmpty(visInfo.avatarURL))
                {
                    ImagesLoader.I.LoadImage(visInfo.avatarURL,
                    (tex) =>
                    {
                        if (this == null)
                            return;

                        avatar.SetWaitingActive(false);
                        avaModel.avatarSprite = tex;
                        avatar.SetPlayer(avaModel);
                    },
                    // loading failed
                    () =>
                    {
                        if (this == null)
                            return;

                        avatar.SetWaitingActive(false);
                        avaModel.avatarSprite = DataManager.I.defaultAvatar;
                        avatar.SetPlayer(avaModel);
                    });
                }
                else
                {
                    avatar.SetWaitingActive(false);
                    avaModel.avatarSprite = DataManager.I.defaultAvatar;
                    avatar.SetPlayer(avaModel);
                }
            },
            // error
            () =>
            {
                // If fetching the visual info fails, the default avatar is shown.
                if (this == null)
                    return;

                avatar.SetWaitingActive(false);
                avaModel.avatarSprite = DataManager.I.defaultAvatar;
                avatar.SetPlayer(avaModel);
            });

        #endregion
    }

    /// <summary>
    /// Leaves the row unselected and does not set info; it shows the Invite layout when logged in
    /// to Facebook and the Login layout otherwise.
    /// </summary>
    public void InitInvite()
    {
        IsSelected = false;
        if (FBManager.I.IsLoggedIn)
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
    /// Turns on only the layout stored under the given type and turns off every other entry.
    /// </summary>
    private void EnableLayout(Type type)
    {
        foreach (var item in typeLayouts.Keys)
        {
            if (item == type)
            {
                typeLayouts[item].SetActive(true);
            }
            else
            {
                typeLayouts[item].SetActive(false);
            }
        }
    }

    #region UI_Handling

    public void Btn_Invite()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        FBManager.I.InviteFriends();
    }

    /// <summary>
    /// The value always changes here, so the setter always raises event_SelectChanged.
    /// </summary>
    public void Btn_Toggle()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        IsSelected = !IsSelected;
    }

    #endregion UI_Handling
}
