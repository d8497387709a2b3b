// Stands in for the PlayFab Unity SDK (client API, models, JSON wrapper) and for the game's PlayFab title (server, cloud script), in process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.ServerModels;
using PlayFab.StandIn;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId = "5A1D";
    }

    public enum PlayFabErrorCode
    {
        AccountNotFound = 1001,
        AccountAlreadyLinked = 1011,
        LinkedAccountAlreadyClaimed = 1012,
        InvalidFacebookToken = 1013,
        AccountNotLinked = 1014,
        NameNotAvailable = 1058,
        NotAuthenticated = 1074,
        ServiceUnavailable = 1123
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public object CustomData;

        public string GenerateErrorReport()
        {
            return ApiEndpoint + ": " + ErrorMessage;
        }
    }

    public static class PlayFabClientAPI
    {
        private static string sessionTicket;

        public static bool IsClientLoggedIn()
        {
            return !string.IsNullOrEmpty(sessionTicket);
        }

        /// <summary>
        /// The request's TitleId is never checked.
        /// </summary>
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/LoginWithCustomID", false, p => PlayFabServer.Login(a => a.CustomId == request.CustomId, request.CreateAccount, a => a.CustomId = request.CustomId), LoggedIn(resultCallback), errorCallback, customData);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            // A token counts as valid when it starts with FBStandIn.TokenPrefix, and the rest is
            // taken as the Facebook user id; Facebook itself is never asked.
            Send("/Client/LoginWithFacebook", false, p =>
            {
                string fbId = PlayFabServer.FacebookUser(request.AccessToken);
                return PlayFabServer.Login(a => a.FacebookId == fbId, request.CreateAccount, a => a.FacebookId = fbId);
            }, LoggedIn(resultCallback), errorCallback, customData);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/LinkFacebookAccount", true, p =>
            {
                string fbId = PlayFabServer.FacebookUser(request.AccessToken);
                PlayerState other = PlayFabServer.Players.FirstOrDefault(a => a.FacebookId == fbId && a != p);
                if (other != null && request.ForceLink != true)
                    throw new PlayFabServer.Refusal(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "Linked account already claimed");
                if (p.FacebookId != null && p.FacebookId != fbId)
                    throw new PlayFabServer.Refusal(PlayFabErrorCode.AccountAlreadyLinked, "Account already linked");
                if (other != null)
                    other.FacebookId = null;
                p.FacebookId = fbId;
                return new LinkFacebookAccountResult();
            }, resultCallback, errorCallback, customData);
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/UnlinkFacebookAccount", true, p =>
            {
                if (p.FacebookId == null)
                    throw new PlayFabServer.Refusal(PlayFabErrorCode.AccountNotLinked, "Account not linked");
                p.FacebookId = null;
                return new UnlinkFacebookAccountResult();
            }, resultCallback, errorCallback, customData);
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/GetTitleData", true, p => new GetTitleDataResult
            {
                Data = PlayFabServer.TitleData.Where(a => request.Keys == null || request.Keys.Count == 0 || request.Keys.Contains(a.Key)).ToDictionary(a => a.Key, a => a.Value)
            }, resultCallback, errorCallback, customData);
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/ExecuteCloudScript", true, p => PlayFabServer.ExecuteCloudScript(p, request), resultCallback, errorCallback, customData);
        }

        /// <summary>
        /// No length check is made, while PlayFab asks for 3 to 25 characters; only a name another
        /// player already holds is refused.
        /// </summary>
        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/UpdateUserTitleDisplayName", true, p =>
            {
                if (PlayFabServer.Players.Any(a => a != p && a.DisplayName == request.DisplayName))
                    throw new PlayFabServer.Refusal(PlayFabErrorCode.NameNotAvailable, "Name not available");
                p.DisplayName = request.DisplayName;
                return new UpdateUserTitleDisplayNameResult { DisplayName = p.DisplayName };
            }, resultCallback, errorCallback, customData);
        }

        public static void UpdateAvatarUrl(UpdateAvatarUrlRequest request, Action<EmptyResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/UpdateAvatarUrl", true, p =>
            {
                p.AvatarUrl = request.ImageUrl;
                return new EmptyResponse();
            }, resultCallback, errorCallback, customData);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/GetAccountInfo", true, p =>
            {
                PlayerState a = PlayFabServer.Player(request.PlayFabId ?? p.PlayFabId);
                return new GetAccountInfoResult
                {
                    AccountInfo = new UserAccountInfo
                    {
                        PlayFabId = a.PlayFabId,
                        Created = a.Created,
                        CustomIdInfo = a.CustomId == null ? null : new UserCustomIdInfo { CustomId = a.CustomId },
                        FacebookInfo = a.FacebookId == null ? null : new UserFacebookInfo { FacebookId = a.FacebookId },
                        TitleInfo = new UserTitleInfo { DisplayName = a.DisplayName, AvatarUrl = a.AvatarUrl, Created = a.Created }
                    }
                };
            }, resultCallback, errorCallback, customData);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/GetPlayerStatistics", true, p => new GetPlayerStatisticsResult
            {
                Statistics = p.Statistics.Where(a => request.StatisticNames == null || request.StatisticNames.Count == 0 || request.StatisticNames.Contains(a.Key))
                    .Select(a => new StatisticValue { StatisticName = a.Key, Value = a.Value }).ToList()
            }, resultCallback, errorCallback, customData);
        }

        public static void GetPlayerTags(GetPlayerTagsRequest request, Action<GetPlayerTagsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/GetPlayerTags", true, p =>
            {
                PlayerState a = PlayFabServer.Player(request.PlayFabId ?? p.PlayFabId);
                return new GetPlayerTagsResult { PlayFabId = a.PlayFabId, Tags = PlayFabServer.FullTags(a) };
            }, resultCallback, errorCallback, customData);
        }

        public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Send("/Client/GetPlayFabIDsFromFacebookIDs", true, p => new GetPlayFabIDsFromFacebookIDsResult
            {
                Data = request.FacebookIDs.SelectMany(id => PlayFabServer.Players.Where(a => a.FacebookId == id))
                    .Select(a => new FacebookPlayFabIdPair { FacebookId = a.FacebookId, PlayFabId = a.PlayFabId }).ToList()
            }, resultCallback, errorCallback, customData);
        }

        private static Action<LoginResult> LoggedIn(Action<LoginResult> resultCallback)
        {
            return rez =>
            {
                sessionTicket = rez.SessionTicket;
                if (resultCallback != null)
                    resultCallback(rez);
            };
        }

        /// <summary>
        /// extraHeaders is never used, and calling without a login throws InvalidOperationException
        /// rather than the SDK's PlayFabException; the request is served at once and only its
        /// callback is posted.
        /// </summary>
        private static void Send<T>(string api, bool needsLogin, Func<PlayerState, T> handler, Action<T> resultCallback, Action<PlayFabError> errorCallback, object customData) where T : PlayFabResultCommon
        {
            if (needsLogin && !IsClientLoggedIn())
                throw new InvalidOperationException("Must be logged in to call this method");

            T result = null;
            PlayFabError error = null;
            try
            {
                result = PlayFabServer.Serve(sessionTicket, needsLogin, handler);
                result.CustomData = customData;
            }
            catch (PlayFabServer.Refusal e)
            {
                error = new PlayFabError { ApiEndpoint = api, HttpCode = e.HttpCode, HttpStatus = e.HttpStatus, Error = e.Code, ErrorMessage = e.Message, CustomData = customData };
            }

            UnityEngine.EngineLoop.Post(() =>
            {
                if (error == null && resultCallback != null)
                    resultCallback(result);
                else if (error != null && errorCallback != null)
                    errorCallback(error);
            });
        }
    }
}

namespace PlayFab.ClientModels
{
    public class PlayFabResultCommon
    {
        public object CustomData;
    }

    public class EmptyResponse : PlayFabResultCommon
    {
    }

    public class LoginWithCustomIDRequest
    {
        public string TitleId;
        public string CustomId;
        public bool? CreateAccount;
    }

    public class LoginWithFacebookRequest
    {
        public string TitleId;
        public string AccessToken;
        public bool? CreateAccount;
    }

    public class LoginResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public bool NewlyCreated;
    }

    public class LinkFacebookAccountRequest
    {
        public string AccessToken;
        public bool? ForceLink;
    }

    public class LinkFacebookAccountResult : PlayFabResultCommon
    {
    }

    public class UnlinkFacebookAccountRequest
    {
    }

    public class UnlinkFacebookAccountResult : PlayFabResultCommon
    {
    }

    public class GetTitleDataRequest
    {
        public List<string> Keys;
    }

    public class GetTitleDataResult : PlayFabResultCommon
    {
        public Dictionary<string, string> Data;
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
    }

    public class ExecuteCloudScriptResult : PlayFabResultCommon
    {
        public string FunctionName;
        public object FunctionResult;
        public List<LogStatement> Logs = new List<LogStatement>();
        public ScriptExecutionError Error;
    }

    public class LogStatement
    {
        public string Level;
        public string Message;
        public object Data;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
        public string StackTrace;
    }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
    {
        public string DisplayName;
    }

    public class UpdateAvatarUrlRequest
    {
        public string ImageUrl;
    }

    public class GetAccountInfoRequest
    {
        public string PlayFabId;
    }

    public class GetAccountInfoResult : PlayFabResultCommon
    {
        public UserAccountInfo AccountInfo;
    }

    public class UserAccountInfo
    {
        public string PlayFabId;
        public DateTime Created;
        public UserCustomIdInfo CustomIdInfo;
        public UserFacebookInfo FacebookInfo;
        public UserTitleInfo TitleInfo;
    }

    public class UserCustomIdInfo
    {
        public string CustomId;
    }

    public class UserFacebookInfo
    {
        public string FacebookId;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
        public string AvatarUrl;
        public DateTime Created;
    }

    public class GetPlayerStatisticsRequest
    {
        public List<string> StatisticNames;
    }

    public class GetPlayerStatisticsResult : PlayFabResultCommon
    {
        public List<StatisticValue> Statistics;
    }

    public class StatisticValue
    {
        public string StatisticName;
        public int Value;
    }

    public class GetPlayerTagsRequest
    {
        public string PlayFabId;
    }

    public class GetPlayerTagsResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public List<string> Tags;
    }

    public class GetPlayFabIDsFromFacebookIDsRequest
    {
        public List<string> FacebookIDs;
    }

    public class GetPlayFabIDsFromFacebookIDsResult : PlayFabResultCommon
    {
        public List<FacebookPlayFabIdPair> Data;
    }

    public class FacebookPlayFabIdPair
    {
        public string FacebookId;
        public string PlayFabId;
    }
}

namespace PlayFab.ServerModels
{
    public class PlayerState
    {
        public string PlayFabId;
        public string CustomId;
        public string FacebookId;
        public string DisplayName;
        public string AvatarUrl;
        public DateTime Created;
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        public List<string> Tags = new List<string>();
        public List<string> LastPlayedDecksIds;
        public List<string> LastPlayedPlayersIds;
        public int? Rating;
        public bool CanStartPvP;
        public string LastDailyReward;
    }
}

namespace PlayFab.Json
{
    public static class JsonWrapper
    {
        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static object DeserializeObject(string json)
        {
            return JsonConvert.DeserializeObject(json);
        }
    }
}

namespace PlayFab.StandIn
{
    public static class PlayFabServer
    {
        public class Refusal : Exception
        {
            public PlayFabErrorCode Code;
            public int HttpCode = 400;
            public string HttpStatus = "BadRequest";

            public Refusal(PlayFabErrorCode code, string message) : base(message)
            {
                Code = code;
            }
        }

        private class Store
        {
            public DateTime NextReset;
            public List<PlayerState> Players = new List<PlayerState>();
        }

        private const string WeeklyScore = "Weekly Score";
        private const int StartRating = 1000;

        public static Dictionary<string, string> TitleData;
        public static bool Reachable = true;
        public static Func<DateTime> Clock = () => DateTime.UtcNow;

        private static readonly object gate = new object();
        private static string stateFile;
        private static Store store;
        private static Dictionary<string, string> tickets;
        private static string lastLogin;

        internal static List<PlayerState> Players
        {
            get { return store.Players; }
        }

        public static void Start(string dataFolder)
        {
            lock (gate)
            {
                JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFabTitleData.json")))) { DateParseHandling = DateParseHandling.None };
                JObject titleData = JObject.Load(reader);
                // PlayFab title data values are strings, so a value that isn't a string in the
                // file is handed out as its compact JSON text.
                TitleData = titleData.Properties().ToDictionary(a => a.Name, a => a.Value.Type == JTokenType.String ? (string)a.Value : a.Value.ToString(Formatting.None));
                Directory.CreateDirectory(dataFolder);
                stateFile = Path.Combine(dataFolder, "playfab.json");
                store = File.Exists(stateFile) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(stateFile)) : new Store { NextReset = NextMonday(Clock()) };
                tickets = new Dictionary<string, string>();
                lastLogin = null;
                Reachable = true;
            }
        }

        public static void SetCanStartPvP(bool canStart)
        {
            lock (gate)
            {
                Player(lastLogin).CanStartPvP = canStart;
                Save();
            }
        }

        internal static T Serve<T>(string ticket, bool needsLogin, Func<PlayerState, T> handler)
        {
            lock (gate)
            {
                if (!Reachable)
                    throw new Refusal(PlayFabErrorCode.ServiceUnavailable, "Cannot resolve destination host") { HttpCode = 503, HttpStatus = "ServiceUnavailable" };
                if (Clock() >= store.NextReset)
                {
                    store.Players.ForEach(a => a.Statistics.Clear());
                    store.NextReset = NextMonday(Clock());
                }
                PlayerState player = null;
                if (needsLogin)
                {
                    // Tickets live only in memory, are cleared by Start and never expire, while
                    // PlayFab session tickets lapse after about a day.
                    if (!tickets.ContainsKey(ticket))
                        throw new Refusal(PlayFabErrorCode.NotAuthenticated, "This API method does not allow anonymous callers.") { HttpCode = 401, HttpStatus = "Unauthorized" };
                    player = Player(tickets[ticket]);
                }
                T result = handler(player);
                Save();
                return result;
            }
        }

        internal static LoginResult Login(Func<PlayerState, bool> match, bool? createAccount, Action<PlayerState> link)
        {
            PlayerState p = store.Players.FirstOrDefault(match);
            bool created = p == null;
            if (created)
            {
                if (createAccount != true)
                    throw new Refusal(PlayFabErrorCode.AccountNotFound, "User not found");
                p = new PlayerState { PlayFabId = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)), Created = Clock() };
                link(p);
                store.Players.Add(p);
            }
            string ticket = p.PlayFabId + "-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            tickets[ticket] = p.PlayFabId;
            lastLogin = p.PlayFabId;
            return new LoginResult { PlayFabId = p.PlayFabId, SessionTicket = ticket, NewlyCreated = created };
        }

        internal static string FacebookUser(string accessToken)
        {
            string fbId = Facebook.Unity.FBStandIn.UserIdOfToken(accessToken);
            if (fbId == null)
                throw new Refusal(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook token");
            return fbId;
        }

        internal static PlayerState Player(string playFabId)
        {
            PlayerState p = store.Players.FirstOrDefault(a => a.PlayFabId == playFabId);
            if (p == null)
                throw new Refusal(PlayFabErrorCode.AccountNotFound, "User not found");
            return p;
        }

        internal static List<string> FullTags(PlayerState p)
        {
            return p.Tags.Select(a => "title." + PlayFabSettings.TitleId + "." + a).ToList();
        }

        internal static ExecuteCloudScriptResult ExecuteCloudScript(PlayerState p, ExecuteCloudScriptRequest request)
        {
            // GeneratePlayStreamEvent is ignored and Logs stays empty; the functions are fixed
            // cases in RunFunction.
            ExecuteCloudScriptResult rez = new ExecuteCloudScriptResult { FunctionName = request.FunctionName };
            JToken args = request.FunctionParameter == null ? null : JToken.FromObject(request.FunctionParameter);
            try
            {
                rez.FunctionResult = RunFunction(p, request.FunctionName, args);
            }
            catch (KeyNotFoundException)
            {
                rez.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + request.FunctionName + " was found to execute" };
            }
            catch (Exception e)
            {
                rez.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message, StackTrace = e.StackTrace };
            }
            return rez;
        }

        private static object RunFunction(PlayerState p, string name, JToken args)
        {
            switch (name)
            {
                case "getLastPlayedDecksIds":
                    return p.LastPlayedDecksIds == null ? null : JsonConvert.SerializeObject(p.LastPlayedDecksIds);
                case "setLastPlayedDecksIds":
                    p.LastPlayedDecksIds = args.ToObject<List<string>>();
                    return null;
                case "getLastPlayedPlayersIds":
                    return p.LastPlayedPlayersIds == null ? null : JsonConvert.SerializeObject(p.LastPlayedPlayersIds);
                case "setLastPlayedPlayersIds":
                    p.LastPlayedPlayersIds = args.ToObject<List<string>>();
                    return null;
                case "getCurrentUserRating":
                    return p.Rating ?? StartRating;
                case "setCurrentUserRating":
                    p.Rating = args.ToObject<int>();
                    return null;
                case "getCanStartPvP":
                    return p.CanStartPvP;
                case "checkDailyReward":
                    string today = Clock().ToString("yyyy-MM-dd");
                    bool due = p.LastDailyReward != today;
                    p.LastDailyReward = today;
                    return due;
                case "addScore":
                    p.Statistics[WeeklyScore] = p.Statistics.GetValueOrDefault(WeeklyScore) + args.ToObject<int>();
                    return null;
                case "getLeaderboards":
                    List<string> friends = FacebookFriends(p);
                    return JsonConvert.SerializeObject(new
                    {
                        Global = Leaderboard(store.Players),
                        Friends = Leaderboard(store.Players.Where(a => a == p || friends.Contains(a.FacebookId))),
                        NextReset_UTC = store.NextReset
                    });
                case "addPlayerTag":
                    string tag = args.ToObject<string>();
                    if (!p.Tags.Contains(tag))
                        p.Tags.Add(tag);
                    return null;
                case "removePlayerTag":
                    p.Tags.Remove(args.ToObject<string>());
                    return null;
                default:
                    throw new KeyNotFoundException(name);
            }
        }

        // Facebook tells its friends only for the account signed in on this device.
        private static List<string> FacebookFriends(PlayerState p)
        {
            Facebook.Unity.FBStandIn.Person account = Facebook.Unity.FBStandIn.Account;
            return account != null && p.FacebookId == account.Id ? account.FriendIds : new List<string>();
        }

        private static object Leaderboard(IEnumerable<PlayerState> players)
        {
            return players.Where(a => a.Statistics.ContainsKey(WeeklyScore)).OrderByDescending(a => a.Statistics[WeeklyScore]).Select((a, i) => new
            {
                rank = i + 1,
                score = a.Statistics[WeeklyScore],
                playfabId = a.PlayFabId,
                name = a.DisplayName,
                avatarUrl = a.AvatarUrl,
                tags = FullTags(a)
            }).ToList();
        }

        private static DateTime NextMonday(DateTime now)
        {
            DateTime day = now.Date.AddDays(((int)DayOfWeek.Monday - (int)now.DayOfWeek + 7) % 7);
            return day <= now ? day.AddDays(7) : day;
        }

        private static void Save()
        {
            File.WriteAllText(stateFile, JsonConvert.SerializeObject(store, Formatting.Indented));
        }
    }
}
