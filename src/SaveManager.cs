/*
 * Persists per-device player state in PlayerPrefs under fixed keys. Each setter writes through
 * SetInt or SetString, which call PlayerPrefs.Save at once. Booleans are stored as 1 and 0.
 * Getters return a default when the key is absent: an empty string, 0, false, or BaseRules for the
 * tutorial state. GetPlayerGuid and GetStarterPackStartDate also write a value the first time they
 * are read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SaveManager
{
    /// <summary>
    /// These strings are the stored keys, so changing one loses the values already saved under it.
    /// </summary>
    private const string PLAYER_GUID = "PlayerGuid";
    private const string TUTORIAL_STATE = "TutorialState";
    private const string TUTORIAL_SEEN = "TutorialSeen";
    private const string GAME_HISTORY = "GameHistory";
    private const string FACEBOOK_ID = "FacebookId";
    private const string SENDED_MESSAGES = "SendedMessagesInfo";
    private const string LOCAL_MESSAGES = "LocalMessagesInfo";
    private const string CONTEST_RESET_TIME = "CurContestResetTime";
    private const string STARTER_PACK_START = "StarterPackStartDate";
    private const string STARTER_PACK_BOUGHT = "StarterPackBought";
    /// <summary>
    /// A prefix: each sale gets its own key, e.g. saleId "x" is stored under "SaleBought_x".
    /// </summary>
    private const string SALE_BOUGHT = "SaleBought_";
    private const string RATE_APP_PASSED = "RateAppPassed";
    private const string SUBSCRIPTION_POPUP_SHOWN = "SubscriptionPopupShown";
    private const string TOURNAMENTS_WON_IN_ROW = "TournamentsWonInRow";
    private const string INVITATION_SHOWN = "InvitationShown";
    private const string INVITE_REWARD_DATE = "InviteRewardReceivedDate";

    public static string GetPlayerGuid()
    {
        // The first call makes and saves a new GUID and later calls return it; after PlayerPrefs
        // is cleared, the next login creates a new account.
        if (!PlayerPrefs.HasKey(PLAYER_GUID))
        {
            SetString(PLAYER_GUID, Guid.NewGuid().ToString());
        }
        return PlayerPrefs.GetString(PLAYER_GUID);
    }

    public static Tutorial.State GetTutorialState()
    {
        // The state is stored as its int value, so reordering Tutorial.State changes how saved
        // values read back.
        return (Tutorial.State)PlayerPrefs.GetInt(TUTORIAL_STATE, (int)Tutorial.State.BaseRules);
    }

    public static void SetTutorialState(Tutorial.State state)
    {
        SetInt(TUTORIAL_STATE, (int)state);
    }

    public static bool GetTutorialSeen()
    {
        return GetBool(TUTORIAL_SEEN);
    }

    public static void SetTutorialSeen(bool seen)
    {
        SetBool(TUTORIAL_SEEN, seen);
    }

    public static string GetGameHistory()
    {
        return PlayerPrefs.GetString(GAME_HISTORY, string.Empty);
    }

    public static void SetGameHistory(string history)
    {
        SetString(GAME_HISTORY, history);
    }

    public static string GetPlayerFacebookId()
    {
        return PlayerPrefs.GetString(FACEBOOK_ID, string.Empty);
    }

    public static void SetPlayerFacebookId(string id)
    {
        SetString(FACEBOOK_ID, id);
    }

    public static string GetSendedMessagesInfo()
    {
        return PlayerPrefs.GetString(SENDED_MESSAGES, string.Empty);
    }

    public static void SetSendedMessagesInfo(string info)
    {
        SetString(SENDED_MESSAGES, info);
    }

    public static List<MessagesManager.MessageModel> GetLocalMessagesInfo()
    {
        string info = PlayerPrefs.GetString(LOCAL_MESSAGES, string.Empty);
        // An absent or empty value gives a new empty list rather than null.
        if (string.IsNullOrEmpty(info))
        {
            return new List<MessagesManager.MessageModel>();
        }
        return SKJson.FromJson<List<MessagesManager.MessageModel>>(info);
    }

    public static void SetLocalMessagesInfo(List<MessagesManager.MessageModel> messages)
    {
        SetString(LOCAL_MESSAGES, SKJson.ToJson(messages));
    }

    public static string GetCurContestResetTime()
    {
        return PlayerPrefs.GetString(CONTEST_RESET_TIME, string.Empty);
    }

    public static void SetCurContestResetTime(string time)
    {
        SetString(CONTEST_RESET_TIME, time);
    }

    // The starter pack offer lasts a day from the first time it is asked about.
    public static bool GetStarterPackStartDate(out DateTime startDate)
    {
        // RoundtripKind keeps the UTC kind written by the "o" format. When nothing parsable is
        // stored, the current time is saved and false is returned. The next call then returns true
        // with that date.
        if (DateTime.TryParse(PlayerPrefs.GetString(STARTER_PACK_START, string.Empty), null, System.Globalization.DateTimeStyles.RoundtripKind, out startDate))
        {
            return true;
        }
        SetString(STARTER_PACK_START, DateTime.UtcNow.ToString("o"));
        return false;
    }

    public static bool GetStarterPackBought()
    {
        return GetBool(STARTER_PACK_BOUGHT);
    }

    public static void SetStarterPackBought(bool bought)
    {
        SetBool(STARTER_PACK_BOUGHT, bought);
    }

    public static bool GetSaleBought(string saleId)
    {
        // A sale never marked reads as not bought.
        return GetBool(SALE_BOUGHT + saleId);
    }

    public static void SaveSaleBought(string saleId, bool bought)
    {
        SetBool(SALE_BOUGHT + saleId, bought);
    }

    public static bool GetRateAppPassed()
    {
        return GetBool(RATE_APP_PASSED);
    }

    public static void SetRateAppPassed(bool passed)
    {
        SetBool(RATE_APP_PASSED, passed);
    }

    public static bool GetSubscriptionPopupShown()
    {
        return GetBool(SUBSCRIPTION_POPUP_SHOWN);
    }

    /// <summary>
    /// There is no way to clear this flag through SaveManager; it only ever becomes true.
    /// </summary>
    public static void SetSubscriptionPopupShown()
    {
        SetBool(SUBSCRIPTION_POPUP_SHOWN, true);
    }

    public static int GetTournamentsWonInRow()
    {
        return PlayerPrefs.GetInt(TOURNAMENTS_WON_IN_ROW, 0);
    }

    public static void SetTournamentsWonInRow(int count)
    {
        SetInt(TOURNAMENTS_WON_IN_ROW, count);
    }

    public static bool GetInvitationShown()
    {
        return GetBool(INVITATION_SHOWN);
    }

    public static void SetInvitationShown(bool shown)
    {
        SetBool(INVITATION_SHOWN, shown);
    }

    public static string GetInviteRewardReceivedDate()
    {
        return PlayerPrefs.GetString(INVITE_REWARD_DATE, string.Empty);
    }

    public static void SetInviteRewardReceivedDate(string date)
    {
        SetString(INVITE_REWARD_DATE, date);
    }

    private static bool GetBool(string key)
    {
        // Any stored int other than 1, or a missing key, reads as false.
        return PlayerPrefs.GetInt(key, 0) == 1;
    }

    private static void SetBool(string key, bool value)
    {
        SetInt(key, value ? 1 : 0);
    }

    private static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }

    private static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.Save();
    }
}
