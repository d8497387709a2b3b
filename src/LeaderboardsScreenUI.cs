/*
 * Shows a scrollable leaderboard built from a Leaderboards object passed to ActivateScreen,
 * switching between its Global and Friends lists. ShowLeaderboard destroys the previous rows and
 * lays out new LeaderboardItem rows from the top at a fixed ItemHeight pitch. It inserts an arrows
 * row wherever ranks jump by more than one and sizes the content to fit. On the next frame it
 * centres the scroll view on the current player's row, found by PlayFab id. curLeaderboard is
 * cleared on deactivation, so the next activation rebuilds the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class LeaderboardsScreenUI : ScreenUI
{
    /// <summary>
    /// Row pitch: row n sits at y = -260 * n, and five rows give a content height of 1300.
    /// </summary>
    const float ItemHeight = 260;
    const float ItemPadding = 0;

	[SerializeField]
    LeaderboardItem item_prefab;

    [SerializeField]
    RectTransform content;

    [SerializeField]
    GameObject btn_Global_Shadow, btn_Friends_Shadow;

    [SerializeField]
    ScrollRectEnsureVisible scrollFocus;

    [SerializeField]
    TMPro.TextMeshProUGUI lbl_timeLeft;

    [SerializeField]
    RectTransform header;

    [SerializeField]
    Vector2 iPhoneXHeaderPos, iPhoneXTimerPos;

    List<LeaderboardItem> curItems;
    LeaderboardsManager.Leaderboard curLeaderboard;
    LeaderboardsManager.Leaderboards leaderboardsInfo;

    protected override void InitScreen()
    {
        base.InitScreen();

        DeactivateScreen();
    }

    protected override void SetIPhoneXLayout()
    {
        header.anchoredPosition = iPhoneXHeaderPos;
        lbl_timeLeft.transform.AsRT().anchoredPosition = iPhoneXTimerPos;
    }

    public override void ActivateScreen(object param)
    {
        base.ActivateScreen(param);
        // Updates the cached current-user entry with the profile's name and score; if that entry
        // belongs to a different PlayFab id, both cached lists are emptied.
        if (LeaderboardsManager.CurrentUserGlobalLeaderboardEntry != null) 
        {
            LeaderboardsManager.CurrentUserGlobalLeaderboardEntry.name = PlayerProfile.PlayerName;
            LeaderboardsManager.CurrentUserGlobalLeaderboardEntry.score = PlayerProfile.Score;
            if (LeaderboardsManager.CurrentUserGlobalLeaderboardEntry.playfabId != SingleScript<NetworkManager>.I.PlayFabId)
            {
                LeaderboardsManager.CachedLeaderboards.Friends.Clear();
                LeaderboardsManager.CachedLeaderboards.Global.Clear();
            }
        }
        // param must be a Leaderboards object; anything else leaves leaderboardsInfo null and the
        // timer line below throws.
        leaderboardsInfo = param as LeaderboardsManager.Leaderboards;

        String timerTextFormat = "{0} " + Localization.Value("leaderboard_screen.days", true) + " {1} " + Localization.Value("leaderboard_screen.hours", true) + " {2} " + Localization.Value("leaderboard_screen.minutes", true);
        // Shown as days, hours and minutes with the localized unit words: 1 day 3 h 45 min gives
        // 1, 3 and 45.
        TimeSpan timeLeft = leaderboardsInfo.NextReset_UTC.Subtract(DateTime.UtcNow);
        lbl_timeLeft.text = string.Format(timerTextFormat, timeLeft.Days, timeLeft.Hours, timeLeft.Minutes);

        ShowLeaderboard(leaderboardsInfo.Global);
    }

    /// <summary>
    /// Choosing the list already shown does nothing; the lists are compared by reference.
    /// </summary>
    void ShowLeaderboard(LeaderboardsManager.Leaderboard leaderboard)
    {
        if (curLeaderboard != leaderboard)
        {
            if (curItems != null)
            {
                curItems.ForEach(a => Destroy(a.gameObject));
                curItems.Clear();
            }
        }
        else
        {
            return;
        }
        curLeaderboard = leaderboard;
        curItems = new List<LeaderboardItem>();

        // An empty list gets a placeholder entry for the local player at rank 1 with score 0,
        // added to the list itself rather than only displayed.
        if (leaderboard.Count == 0)
        {
            leaderboard.Add(new LeaderboardsManager.LeaderboardEntry() { avatarUrl = PlayerProfile.AvatarUrl, name = PlayerProfile.PlayerName, playfabId = SingleScript<NetworkManager>.I.PlayFabId, rank = 1, score = 0, tags = new List<string>() { "Badge_" + (int)PlayerProfile.Badge } });
        }

        int itemCount = 0;
        // prevRank starts at the first entry's rank, so no arrows row comes before the first row.
        int prevRank = leaderboard[0].rank;
        for (int i = 0; i < leaderboard.Count; i++)
        {
            LeaderboardsManager.LeaderboardEntry entry = leaderboard[i];
            // When not logged in to Facebook, every Friends entry is skipped, and only the row
            // added after the loop remains.
            if ((leaderboard == leaderboardsInfo.Friends) && (!SSingleton<FBManager>.I.IsLoggedIn))
            {
                continue;
            }
            // Gap test on absolute ranks: going from rank 3 to rank 7 differs by 4 and inserts an
            // arrows row, while 3 to 4 does not.
            if (Mathf.Abs(Mathf.Abs(prevRank)-Mathf.Abs(entry.rank)) > 1)
            {
                var arrowsItem = AddItem(itemCount);
                arrowsItem.InitArrows();
                curItems.Add(arrowsItem);
                itemCount++;
            }
            var item = AddItem(itemCount);
            item.InitPlayer(entry);
            curItems.Add(item);
            itemCount++;
            prevRank = entry.rank;
        }
        // The Friends list always ends with an extra row, which InitInvite turns into an invite or
        // a login row.
        if (leaderboard == leaderboardsInfo.Friends)
        {
            var item = AddItem(itemCount);
            curItems.Add(item);
            item.InitInvite();
            itemCount++;
        }
        content.sizeDelta = new Vector2(content.sizeDelta.x, ItemHeight * itemCount);
        // The shadow goes on the button of the list that is not selected.
        if (leaderboard == leaderboardsInfo.Global)
        {
            btn_Global_Shadow.SetActive(false);
            btn_Friends_Shadow.SetActive(true);
        }
        else
        {
            btn_Global_Shadow.SetActive(true);
            btn_Friends_Shadow.SetActive(false);
        }
        // Focusing runs on the next frame, once the new rows and content size are in place.
        DeferredRun.RunNextFrame(TryFocusOnCurPlayer);
    }

    /// <summary>
    /// Rows are created without a parent and then reparented, so scale and size are copied from the
    /// prefab; the index sets the vertical offset.
    /// </summary>
    LeaderboardItem AddItem(int curItemsCount)
    {
        var item = Instantiate(item_prefab.gameObject).GetComponent<LeaderboardItem>();
        item.gameObject.SetActive(true);
        RectTransform tr = item.transform.AsRT();
        tr.SetParent(content);
        tr.anchoredPosition = new Vector3(0, -ItemHeight * curItemsCount);
        tr.localScale = item_prefab.transform.AsRT().localScale;
        tr.sizeDelta = item_prefab.transform.AsRT().sizeDelta;

        return item;
    }

    void TryFocusOnCurPlayer()
    {
        // The type check leaves out arrows and invite rows. Without a match the view centres on
        // the first row, which exists because an empty list gets a placeholder and Friends always
        // gets its extra row.
        var curPlayerItem = curItems.FirstOrDefault(a => a.type == LeaderboardItem.Type.Player && a.info.playfabId == SingleScript<NetworkManager>.I.PlayFabId);
        if (curPlayerItem != null)
        {
            scrollFocus.CenterOnItem(curPlayerItem.transform.AsRT());
        }
        else
        {
            scrollFocus.CenterOnItem(curItems[0].transform.AsRT());
        }
    }

	public void Btn_Back()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        ScreenUI.ChangeScreen(ScreenType.Start);
    }

    public void Btn_Global()
    {
        SoundController.PlaySound(AudioClipName.cards_players_list_appear);
        ShowLeaderboard(leaderboardsInfo.Global);
    }

    public void Btn_Friends()
    {
        SoundController.PlaySound(AudioClipName.cards_players_list_appear);
        ShowLeaderboard(leaderboardsInfo.Friends);
    }

    public void Btn_ContestRules()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        Popup.ShowPopup(PopupType.MagicContest);
    }

    protected override void EscapeButtonPressed()
    {
        Btn_Back();
    }

    /// <summary>
    /// Clearing curLeaderboard makes the next ActivateScreen rebuild the rows instead of taking the
    /// same-list early return.
    /// </summary>
    public override void DeactivateScreen()
    {
        base.DeactivateScreen();
        curLeaderboard = null;
    }
}
