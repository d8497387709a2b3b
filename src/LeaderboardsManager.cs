/*
 * Reads and caches leaderboards produced by a cloud script function, submits scores, and reads the
 * player's "Weekly Score" statistic. GetLeaderboards deserializes the JSON result, sorts both
 * boards by rank, makes ranks strictly increasing, then stores the result in CachedLeaderboards
 * and the player's global entry in CurrentUserGlobalLeaderboardEntry. TryGetLeaderboards forces a
 * refresh and keeps retrying after failures, and a flag keeps only one such chain running.
 * AddScore submits a score, starts a refresh, and also raises the player's score in the cached
 * boards.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Linq;

public static class LeaderboardsManager
{
    #region Public Types

    public class LeaderboardEntry
    {
        public int rank;
        public int score;
        public string playfabId;
        public string name;
        public string avatarUrl;
        public List<string> tags;

        public bool IsCurrentPlayer
        {
            // An entry belongs to the current player when its id matches the PlayFabId held by
            // NetworkManager.
            get { return playfabId == SingleScript<NetworkManager>.I.PlayFabId; }
        }

        public BadgeType Badge
        {
            get
            {
                // Example: tags "Badge_2" and "x_Badge_5", with both values defined in BadgeType,
                // give 5, because the prefix may appear anywhere in a tag. Non-numeric or
                // undefined values are skipped, and with no match the result is (BadgeType)0.
                var maxVal = 0;
                var prefix = "Badge_";
                if(tags == null)
                    UnityEngine.Debug.Log(tags == null);
                // A null tag list is read as empty.
                foreach (var tag in tags ?? new List<string>())
                {
                    var ind = tag.IndexOf(prefix);
                    if (ind == -1)
                        continue;

                    var badgeValueString = tag.Substring(ind + prefix.Length);
                    int badgeValue = 0;
                    if (int.TryParse(badgeValueString, out badgeValue) && Enum.IsDefined(typeof(BadgeType), badgeValue) && badgeValue > maxVal)
                    {
                        maxVal = badgeValue;
                    }
                }
                return (BadgeType)maxVal;
            }
        }
    }

    public class Leaderboard : List<LeaderboardEntry>
    {
    }

    public class Leaderboards
    {
        public Leaderboard Global;
        public Leaderboard Friends;
        public DateTime NextReset_UTC;
    }

    #endregion Public Types

    #region Public Methods

    public static int CurrentUserGlobalLeaderboardRank
    {
        get
        {
            if (CurrentUserGlobalLeaderboardEntry == null)
            {
                // -1 means the player has no entry in the cached global board.
                return -1;
            }
            return CurrentUserGlobalLeaderboardEntry.rank;
        }
    }

    public static void GetCurrentUserScore(Action<int> success, Action fail)
    {
        // Only the first returned statistic is used, and 0 is reported when the player has none.
        var req = new GetPlayerStatisticsRequest { StatisticNames = new List<string> { "Weekly Score" } };
        PlayFabClientAPI.GetPlayerStatistics(
            req,
            rez =>
            {
                if (success != null)
                {
                    if (rez.Statistics.Count == 0)
                    {
                        success(0);
                    }
                    else
                    {
                        success(rez.Statistics[0].Value);
                    }
                }
            },
            error =>
            {
                if (fail != null)
                {
                    fail();
                }
            });
    }

    public static void GetLeaderboards(Action<Leaderboards> success, Action fail, bool force = false)
    {
        // Callers get the cached boards unless force is set or nothing has been loaded yet.
        if (!force && CachedLeaderboards != null)
        {
            if (success != null)
            {
                success(CachedLeaderboards);
            }

            return;
        }

        PlayfabCallsProvider.ExecuteCloudScript(
            PlayfabCallsProvider.CloudScriptFunction.getLeaderboards,
            null,
            (obj) =>
            {
                // A missing or non-string result counts as a failure.
                if (obj == null
                 || !(obj is string))
                {
                    fail();
                    return;
                }

                Leaderboards leader = PlayFab.Json.JsonWrapper.DeserializeObject<Leaderboards>((string)obj);

                // Sorting must come first, because HandleDuplicatedRanks only compares each entry
                // with the one before it.
                leader.Global.Sort((a, b) => a.rank.CompareTo(b.rank));
                leader.Friends.Sort((a, b) => a.rank.CompareTo(b.rank));

                HandleDuplicatedRanks(leader.Global);
                HandleDuplicatedRanks(leader.Friends);

                CachedLeaderboards = leader;

                if (CachedLeaderboards != null
                 && CachedLeaderboards.Global != null)
                {
                    // Stays null when the current player is not on the global board.
                    CurrentUserGlobalLeaderboardEntry = CachedLeaderboards.Global.FirstOrDefault(a => a.IsCurrentPlayer);
                }
                else
                {
                    CurrentUserGlobalLeaderboardEntry = null;
                }

                if (success != null)
                {
                    success(leader);
                }
            },
            fail);
    }

    public static Leaderboards CachedLeaderboards = null;

    public static LeaderboardEntry CurrentUserGlobalLeaderboardEntry;

    public static void TryGetLeaderboards()
    {
        // Calls made while a refresh chain is running are ignored.
        if (tryGetLeaderboardsInProgress)
        {
            return;
        }

        tryGetLeaderboardsInProgress = true;

        GetLeaderboards(
            (leaderboards) =>
            {
                tryGetLeaderboardsInProgress = false;
            },
            () =>
            {
                tryGetLeaderboardsInProgress = false;

                // On failure, the flag is cleared before DeferredRun schedules another attempt
                // with 2.0f, so the retry itself is not blocked by the guard.
                DeferredRun.Run(2.0f, () =>
                {
                    TryGetLeaderboards();
                });
            },
            true);
    }

    #endregion Public Methods

    #region Private Fields

    private static bool tryGetLeaderboardsInProgress;

    #endregion Private Fields

    #region Private Methods

    /// <summary>
    /// Raises any rank that is not above the previous one to previous + 1, and keeps existing gaps.
    /// Example: ranks 1, 3, 3, 3 become 1, 3, 4, 5.
    /// </summary>
    private static void HandleDuplicatedRanks(Leaderboard leaderboard)
    {
        if (leaderboard.Count < 2)
            return;

        for (int i = 1; i < leaderboard.Count; i++)
        {
            var prev = leaderboard[i - 1];
            var cur = leaderboard[i];
            var diff = cur.rank - prev.rank;
            if (diff <= 0)
                cur.rank = prev.rank + 1;
        }
    }

    public static void AddScore(int score)
    {
        PlayfabCallsProvider.ExecuteCloudScript(
            PlayfabCallsProvider.CloudScriptFunction.addScore,
            score,
            (obj) =>
            {
                // The refresh replaces CachedLeaderboards when its result arrives; the increments
                // below only update the current cache, leave ranks unchanged, and are also applied
                // when a refresh is already running and this call is ignored.
                TryGetLeaderboards();

                if (CachedLeaderboards != null)
                {
                    if (CachedLeaderboards.Friends != null)
                    {
                        CachedLeaderboards.Friends.Where(a => a.IsCurrentPlayer).Do((a) => a.score += score);
                    }

                    if (CachedLeaderboards.Global != null)
                    {
                        CachedLeaderboards.Global.Where(a => a.IsCurrentPlayer).Do((a) => a.score += score);
                    }
                }
            },
            null);
    }
    #endregion Private Methods
}
