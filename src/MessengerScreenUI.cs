/*
 * Lists gift messages as MessengerItem rows that the user can select and accept, and offers
 * Facebook invite, send and login. ActivateScreen stores the previous screen and the gift messages
 * from its parameter, then ShowMessages rebuilds the rows, stacks them ItemHeight apart and sets
 * the layout for the login state. Row selection changes go to OnItemSelectChanged, which keeps the
 * select-all mark in sync. Btn_Accept credits hints and magic for the selected rows, deletes those
 * messages and rebuilds from MessagesManager's cache. LoginToFB chains Facebook init, Facebook
 * login and the server login, and ReactivateScreen refreshes the screen once the player profile
 * arrives.
 */
using Facebook.Unity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MessengerScreenUI : ScreenUI
{
    /// <summary>
    /// Row i sits at y = -250 * i, and the content height is 250 times the row count.
    /// </summary>
    private const float ItemHeight = 250;
    private const float ItemPadding = 0;

    [SerializeField]
    private MessengerItem item_prefab;
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private TMPro.TextMeshProUGUI lbl_info;
    [SerializeField]
    private RectTransform centerRect;
    [SerializeField]
    private RectTransform listRect;
    [SerializeField]
    private GameObject go_selectAll;
    [SerializeField]
    private GameObject go_sendToFriends;
    [SerializeField]
    private MessengerItem item_fb;

    [SerializeField]
    private RectTransform header;
    [SerializeField]
    private Vector2 iPhoneXHeaderPos;

    /// <summary>
    /// Rows shown now; each ShowMessages call destroys and replaces them.
    /// </summary>
    List<MessengerItem> curItems;
    List<MessagesManager.MessageModel> messages;
    /// <summary>
    /// Screen that Btn_Back returns to.
    /// </summary>
    ScreenType prevScreenType;
    
    protected override void InitScreen()
    {
        base.InitScreen();
        DeactivateScreen();
    }

    protected override void SetIPhoneXLayout()
    {
        header.anchoredPosition = iPhoneXHeaderPos;
    }

    /// <summary>
    /// With a null parameter, as ReactivateScreen passes, the stored messages and previous screen
    /// are kept and only the display is redrawn.
    /// </summary>
    public override void ActivateScreen(object param)
    {
        base.ActivateScreen(param);

        if (param != null)
        {
            MessengerScreenParam param_casted = param as MessengerScreenParam;
            this.prevScreenType = param_casted.prevScreenType;
            this.messages = param_casted.messages;
            messages = messages.Where(a => a.messageType == MessagesManager.MessageType.Gift).ToList();
        }

        ShowMessages();
    }

    void ShowMessages()
    {
        // Destroys the rows from the previous call before building new ones.
        if (curItems != null)
        {
            curItems.ForEach(a => Destroy(a.gameObject));
            curItems.Clear();
        }

        curItems = new List<MessengerItem>();

        int curItemsCount = 0;
        for (int i = 0; i < messages.Count; i++)
        {
            var item = messages[i];

            MessengerItem newMsgItem = AddItem(curItemsCount);
            if (item.IsSystem())
            {
                newMsgItem.InitSystem(item);
            }
            else
            {
                newMsgItem.InitPlayer(item);
            }
            // Subscribed after Init, so the row's initial IsSelected = true does not update the
            // select-all mark.
            newMsgItem.event_SelectChanged += OnItemSelectChanged;
            curItems.Add(newMsgItem);
            curItemsCount += 1;
        }

        // item_fb is a fixed row outside curItems, so select-all and accept never touch it.
        item_fb.InitInvite();

        // When logged in, the info label is hidden and the list gets the full center area;
        // otherwise the list moves down 135 and shrinks by 270 to leave room for lbl_info.
        if (FBManager.I.IsLoggedIn)
        {
            lbl_info.gameObject.SetActive(false);
            centerRect.anchorMin = new Vector2(0, 0.09465467f);
            centerRect.anchorMax = new Vector2(1, 0.910441f);
            go_sendToFriends.SetActive(true);

            listRect.localPosition = Vector3.zero;
            listRect.anchoredPosition = Vector2.zero;
            listRect.sizeDelta = new Vector2(0, -540f);
        }
        else
        {
            lbl_info.gameObject.SetActive(true);
            centerRect.anchorMin = new Vector2(0, 0.09465467f);
            centerRect.anchorMax = new Vector2(1, 0.8463451f);
            go_sendToFriends.SetActive(false);

            listRect.localPosition = new Vector3(0, -135f, 0);
            listRect.anchoredPosition = new Vector2(0, -135f);
            listRect.sizeDelta = new Vector2(0, -270f);
        }

        // Sizes the scroll content to the rows; for example, 3 rows give a height of 750.
        content.sizeDelta = new Vector2(content.sizeDelta.x, ItemHeight * curItemsCount);
    }

    void OnItemSelectChanged(MessengerItem item)
    {
        // Only System rows are checked, so Player rows never affect the mark; with no System rows,
        // All returns true and the mark turns on.
        if (curItems.Where(a => a.type == MessengerItem.Type.System).All(a => a.IsSelected == true))
        {
            go_selectAll.SetActive(true);
        }
        else
        {
            go_selectAll.SetActive(false);
        }
    }

    /// <summary>
    /// Creates a row under content at the given index. SetParent keeps world space by default, so
    /// the prefab's scale and size are copied back afterwards.
    /// </summary>
    MessengerItem AddItem(int curItemsCount)
    {
        MessengerItem newItem = Instantiate(item_prefab.gameObject).GetComponent<MessengerItem>();
        newItem.gameObject.SetActive(true);
        RectTransform rect = newItem.transform as RectTransform;
        rect.SetParent(content);

        rect.anchoredPosition = new Vector2(0, -ItemHeight * curItemsCount);
        rect.localScale = (item_prefab.transform as RectTransform).localScale;
        rect.sizeDelta = (item_prefab.transform as RectTransform).sizeDelta;

        return newItem;
    }

    #region UI_Handling

    public void Btn_Back()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);

        ScreenUI.ChangeScreen(prevScreenType);
    }

    protected override void EscapeButtonPressed()
    {
        Btn_Back();
    }

    public void Btn_SelectAll()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);

        go_selectAll.SetActive(!go_selectAll.activeSelf);

        // The handler is detached during each assignment, so the mark set above is not recomputed
        // row by row.
        foreach (var item in curItems)
        {
            item.event_SelectChanged -= OnItemSelectChanged;
            item.IsSelected = go_selectAll.activeSelf;
            item.event_SelectChanged += OnItemSelectChanged;
        }
    }

    public void Btn_Accept()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);

        var hintsInfos = curItems.Where(a => a.IsSelected == true && a.info.messageType == MessagesManager.MessageType.Gift && a.info.contentType == MessagesManager.ContentType.Hints).ToList();
        var magicInfos = curItems.Where(a => a.IsSelected == true && a.info.messageType == MessagesManager.MessageType.Gift && a.info.contentType == MessagesManager.ContentType.Magic).ToList();

        // When hints are already at the maximum, all hint rows are dropped from this accept; their
        // messages are not deleted and show up again after the rebuild.
        if (PlayerProfile.Hints >= PlayerProfile.MaxHintsCount && hintsInfos.Count > 0)
        {
            Popup.ShowPopup(PopupType.HintsOverload);
            hintsInfos.Clear();
        }

        int magicSumm = 0;
        int hintsSumm = 0;
        // Each hint message is deleted as it is counted. Once the total reaches the maximum and
        // more rows remain, it stops: with Hints 8, max 10 and rows of 1, 2 and 3, it stops after
        // the second row and credits 3.
        foreach (var item in hintsInfos)
        {
            hintsSumm += item.info.count;
            MessagesManager.DeleteMessage(item.info._id, null, null);
            if (PlayerProfile.Hints + hintsSumm >= PlayerProfile.MaxHintsCount && item != hintsInfos.Last())
            {
                Popup.ShowPopup(PopupType.HintsOverload);
                break;
            }
        }

        foreach (var item in magicInfos)
        {
            magicSumm += item.info.count;
            MessagesManager.DeleteMessage(item.info._id, null, null);
        }

        // Both changes are applied even when one of the sums is zero.
        if (hintsSumm + magicSumm > 0)
        {
            PlayerProfile.ChangeHints(hintsSumm);
            PlayerProfile.ChangeMagic(magicSumm);
        }

        // Reloads gift messages from the cache and rebuilds every row, which leaves all rows
        // selected again.
        messages = MessagesManager.CachedMessages.Where(a => a.messageType == MessagesManager.MessageType.Gift).ToList();
        ShowMessages();
    }

    public void Btn_SendToFriends()
    {
        // Excludes the Facebook ids that MessagesManager returns for Gift messages.
        FBManager.I.SendHintsToFriends(MessagesManager.GetExcludedFbIds(MessagesManager.MessageType.Gift));
    }

    public void LoginToFB()
    {
        // Input stays off for the whole flow; it comes back on when init or login fails, or in
        // ReactivateScreen after the profile arrives.
        EventSystemEnabler.I.Disable();
        FBManager.I.Init(() =>
        {
            FBManager.I.Login(() =>
            {
                // Subscribed before the server login starts, so the profile event reaches
                // ReactivateScreen.
                PlayerProfile.playerProfileGot += ReactivateScreen;
                NetworkManager.I.LoginWithFacebookId();
            },
            () =>
            {
                EventSystemEnabler.I.Enable();
            },
            () =>
            {
                PlayerProfile.playerProfileGot += ReactivateScreen;
                NetworkManager.I.LoginWithFacebookId();
            });
        },
        () =>
        {
            EventSystemEnabler.I.Enable();
        });
    }

    void ReactivateScreen()
    {
        item_fb.InitInvite();
        // A null parameter keeps the messages and prevScreenType, and ShowMessages lays the screen
        // out again for the logged-in state.
        ActivateScreen(null);
        EventSystemEnabler.I.Enable();
        // Unsubscribes itself so it runs once for each login.
        PlayerProfile.playerProfileGot -= ReactivateScreen;
    }

    #endregion UI_Handling
}
