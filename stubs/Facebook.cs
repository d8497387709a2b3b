// Stands in for the Facebook SDK for Unity (Facebook.Unity, and its MiniJSON handed on to Newtonsoft.Json): no network; login and the graph answer from a stand-in account (FBStandIn).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppInviteResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    class Result : ILoginResult, IGraphResult, IAppInviteResult, IAppRequestResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public IEnumerable<string> To { get; set; }

        public string RawResult
        {
            get { return ResultDictionary == null ? null : JsonConvert.SerializeObject(ResultDictionary); }
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
    }

    public static class Utilities
    {
        public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
        {
            object obj;
            if (dictionary != null && dictionary.TryGetValue(key, out obj) && obj is T)
            {
                value = (T)obj;
                return true;
            }
            value = default(T);
            return false;
        }
    }

    public static class FBStandIn
    {
        public class Person
        {
            public string Id;
            public string Name;
            public string PictureUrl;
            public List<string> FriendIds = new List<string>();
        }

        public const string AppId = "100200300400500";
        public const string TokenPrefix = "standin-token-";

        // The account signed in on the device; null: the player cancels the login dialog.
        public static Person Account = new Person
        {
            Id = "100000000000001",
            Name = "Alex Standin",
            PictureUrl = "https://graph.facebook.com/100000000000001/picture",
            FriendIds = { "100000000000002", "100000000000003" }
        };

        public static readonly List<(string Name, float? ValueToSum, Dictionary<string, object> Parameters)> AppEvents = new List<(string, float?, Dictionary<string, object>)>();

        // What the server side (the PlayFab stand-in) learns from a token: its user id.
        public static string UserIdOfToken(string token)
        {
            return token != null && token.StartsWith(TokenPrefix) ? token.Substring(TokenPrefix.Length) : null;
        }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static string AppId { get { return FBStandIn.AppId; } }

        // The SDK keeps its login on the device: the signed-in account, in the device's folder, back at init.
        static string SavedLogin
        {
            get { return System.IO.Path.Combine(Application.persistentDataPath, "facebook.json"); }
        }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// onHideUnity is never called here, though the SDK calls it when its dialogs cover the
        /// game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            EngineLoop.Post(() =>
            {
                if (System.IO.File.Exists(SavedLogin))
                {
                    FBStandIn.Account = JsonConvert.DeserializeObject<FBStandIn.Person>(System.IO.File.ReadAllText(SavedLogin));
                    AccessToken.CurrentAccessToken = new AccessToken(FBStandIn.TokenPrefix + FBStandIn.Account.Id, FBStandIn.Account.Id);
                }
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void ActivateApp()
        {
            LogAppEvent("fb_mobile_activate_app");
        }

        /// <summary>
        /// permissions are ignored and no dialog shows; a login is answered at once from
        /// FBStandIn.Account and also written to the saved-login file.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            EngineLoop.Post(() =>
            {
                var result = new Result { Cancelled = FBStandIn.Account == null };
                if (!result.Cancelled)
                {
                    AccessToken.CurrentAccessToken = new AccessToken(FBStandIn.TokenPrefix + FBStandIn.Account.Id, FBStandIn.Account.Id);
                    System.IO.File.WriteAllText(SavedLogin, JsonConvert.SerializeObject(FBStandIn.Account));
                    result.AccessToken = AccessToken.CurrentAccessToken;
                    result.ResultDictionary = new Dictionary<string, object> { { "user_id", result.AccessToken.UserId }, { "access_token", result.AccessToken.TokenString } };
                }
                if (callback != null) callback(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            System.IO.File.Delete(SavedLogin);
        }

        /// <summary>
        /// formData is ignored, and only a GET on me, while logged in, gives data; every other
        /// request gets an Error.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            EngineLoop.Post(() =>
            {
                if (callback != null) callback(Graph(query, method));
            });
        }

        // The graph knows the signed-in user: GET /me?fields=id,name,first_name,picture,friends
        static Result Graph(string query, HttpMethod method)
        {
            string[] parts = query.Split('?');
            if (!IsLoggedIn || method != HttpMethod.GET || parts[0].Trim('/') != "me")
            {
                return new Result { Error = "Unsupported request: " + method + " " + query };
            }
            FBStandIn.Person me = FBStandIn.Account;
            var fields = new Dictionary<string, object>
            {
                { "id", me.Id },
                { "name", me.Name },
                { "first_name", me.Name.Split(' ')[0] },
                { "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", me.PictureUrl } } } } },
                { "friends", new Dictionary<string, object> { { "data", me.FriendIds.Select(id => new Dictionary<string, object> { { "id", id } }).ToList() } } }
            };
            // A field this table lacks is dropped without error, unlike the Graph API; for
            // me?fields=id,picture only those two come back, and with no query, id and name.
            string[] asked = parts.Length > 1 ? parts[1].Replace("fields=", "").Split(',') : new[] { "id", "name" };
            return new Result { ResultDictionary = asked.Where(fields.ContainsKey).ToDictionary(f => f, f => fields[f]) };
        }

        // The friend picker: the player picks every friend offered (all friends use the app, less the excluded).
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            EngineLoop.Post(() =>
            {
                var offered = to ?? FBStandIn.Account.FriendIds.Where(id => excludeIds == null || !excludeIds.Contains(id));
                List<string> picked = offered.Take(maxRecipients ?? int.MaxValue).ToList();
                var result = new Result { Cancelled = picked.Count == 0 };
                if (!result.Cancelled)
                {
                    result.To = picked;
                    result.ResultDictionary = new Dictionary<string, object> { { "request", Guid.NewGuid().ToString("N") }, { "to", string.Join(",", picked) } };
                }
                if (callback != null) callback(result);
            });
        }

        /// <summary>
        /// Events are only added to FBStandIn.AppEvents and never sent.
        /// </summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            FBStandIn.AppEvents.Add((logEvent, valueToSum, parameters));
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            var purchase = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>());
            purchase["fb_currency"] = currency;
            LogAppEvent("fb_mobile_purchase", logPurchase, purchase);
        }

        public static class Mobile
        {
            /// <summary>
            /// No dialog shows, and the result always has didComplete true.
            /// </summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                EngineLoop.Post(() =>
                {
                    if (callback != null) callback(new Result { ResultDictionary = new Dictionary<string, object> { { "didComplete", true } } });
                });
            }
        }
    }
}
