/*
 * Holds the title-wide configuration read from PlayFab title data after login. Init looks for the
 * Settings, Quests and Sales keys, each holding a JSON string. For each key it finds, it replaces
 * the matching static value. A missing key leaves the earlier value in place.
 */
using System;
using System.Collections.Generic;

public static class PlayfabTitleData
{
    [Serializable]
    public class TitleSettings
    {
        public string MLabBaseUrl;
        public string MLabDBName;
        public string MLabKey;

        public int MaxHintsCount;
        public int DailyRewardHintsAmount;
        public int RateApp_TournamentsWonInRowCount;

        public int MaxSavedGamesPerDeck;
        public int MaxLastPlayedExcludedGames;
        public int MaxLastPlayedExcludedPlayers;
        public float RepeaterGameChance;
        public float PhotonWaitForOpponentTimeout;

        public int MaxLoseInARow;
        public float StartWinRateForBalancer;
        public float MedianWinRateForBalancer;
        public float MinWinRateForBalancer;
        public float MinGameSpeedModifyer;
        public float MaxGameSpeedModifyer;
        public bool MakeEasierForBalancer;
        /// <summary>
        /// List fields stay null unless the Settings JSON includes them.
        /// </summary>
        public List<float> CountryGameSpeedModifyer_Mobile;

        public List<int> StarsNeededForCountries;
        public List<float> StarChanceForCountries;
    }

    /// <summary>
    /// Starts as an object of defaults (null strings, zeros), so code that reads it before Init
    /// gets no null; Pinger waits while MLabBaseUrl is empty.
    /// </summary>
    public static TitleSettings Settings = new TitleSettings();

    /// <summary>
    /// Null until title data contains a Quests entry.
    /// </summary>
    public static PlayfabTitleDataQuestsContainer Quests;

    public static void Init(Dictionary<string, string> data)
    {
        string json;
        if (data.TryGetValue("Settings", out json))
        {
            // The whole object is replaced, so a setting absent from the JSON falls back to its
            // default rather than keeping its old value.
            Settings = SKJson.FromJson<TitleSettings>(json);
        }
        if (data.TryGetValue("Quests", out json))
        {
            Quests = SKJson.FromJson<PlayfabTitleDataQuestsContainer>(json);
        }
        if (data.TryGetValue("Sales", out json))
        {
            PlayfabTitleDataSalesContainer.sales = SKJson.FromJson<List<SaleInfo>>(json);
        }
    }
}
