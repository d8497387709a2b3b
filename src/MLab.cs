/*
 * Builds REST URLs for a document database with collections such as SKDecks and SKGames, and sends
 * GET, PUT and DELETE requests to them as Unity coroutines that report through success and fail
 * callbacks. MLabCalls turns a collection, document id and query into a URL via GetCallUrl, and
 * MakeCall sends a UnityWebRequest and hands the response body to a callback. MLabTempStuff drives
 * batches of those calls: it pages through decks or games, collects games whose deck lookup comes
 * back as not found, deletes lists of documents and writes each result list to a local JSON file.
 * Every batch counts its outstanding requests in the shared callsInProgress field and waits frame
 * by frame until that count reaches zero. The serializable classes mirror the stored JSON shapes,
 * and the two container types wrap a bare JSON array in a "c" field so that it can be parsed as an
 * object.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

#region Deck & Game definition

    /// <summary>
    /// Deck document as read back from the SKDecks collection; only _id is used by the batch code
    /// below, for deletes and for matching games.
    /// </summary>
    [Serializable]
    public class MLabDeck {
        public string _id;
        public string deck;
    }

    /// <summary>
    /// Game document from SKGames; deckId links it to an MLabDeck._id, which GetGamesWithoutDecks
    /// uses to look up the owning deck.
    /// </summary>
    [Serializable]
    public class MLabGame {
        public string _id;
        public string deckId;

        public int rating;
        public int ratingTier;
        public string moves;
        public int magicUsedCount;
        public int playsCount;

        public bool allKings;
    }

#endregion

#region Player definition
/// <summary>
/// Serializable player record whose public fields map one to one onto JSON keys, so renaming a
/// field changes the key it reads and writes.
/// </summary>
[Serializable]
public class MLabProfile
{
    public string _id;
    public string facebookID;
    public string playerName;
    public string avatarURL;
    public int gamesCount;
    public int gamesWonCount;
    public int tournamentsWonCount;
    public int score;
    public string tournamentUnlockTime;
    public string practiceUnlockTime;
    public int hintsCount;
    public int magicCount;
    public int freeMagicCount;
    public int paidMagicCount;
    public int freeTournamentUnlocks;
    public bool autoFlyToSuitEnabled;
    public bool subscriptionMagicOn;
    public int __badge;
    public string tutorialState;
    public string rating;
    public WTProgress wtProgress;
    public ActiveQuestsContainer activeQuests;
    public bool questsWindowWasOpened;
}
#endregion

#region Container

    /// <summary>
    /// Wrapper that lets a bare JSON array be parsed and written through SKJson by placing it under
    /// the single field c.
    /// </summary>
    [Serializable]
    public class MLabContainer<T> {

        public List<T> c;

        /// <summary>
        /// Wraps the raw array text as { "c": ... } before parsing, so "[1,2]" becomes "{ \"c\":
        /// [1,2]}" and fills c with both elements.
        /// </summary>
        public static MLabContainer<T> FromString(string _str) {
            string str = "{ \"c\": " + _str + "}";

            return SKJson.FromJson<MLabContainer<T>>(str);
        }

        /// <summary>
        /// Produces the inverse of FromString: serializes the wrapper, then strips the object
        /// prefix and the closing brace so only the array text is left.
        /// </summary>
        public string ToRawString() {
            string str = SKJson.ToJson(this);

            // Removes exactly five leading characters, which matches a compact {"c": prefix; if
            // the serializer added spaces or renamed the field, this would cut into the array.
            str = str.Remove(0, 5);
            str = str.Remove(str.Length - 1, 1);

            return str;
        }
    }

#endregion

/// <summary>
/// Singleton that builds request URLs and runs the HTTP calls as coroutines on itself, so it must
/// be alive in the scene while a call is in flight.
/// </summary>
public class MLabCalls : SSingleton<MLabCalls> {

#region Url construction

    /// <summary>
    /// Member names are turned into text by the string concatenation in GetCallUrl, so each name
    /// must match the remote collection name exactly.
    /// </summary>
    public enum Collection {
        SKDecks,
        SKGames,
        SKMessages,
        SKMiscData,
        SKUsers
    }

    /// <summary>
    /// Fills a URL template in two placeholder passes, for example table SKDecks, docId "abc" and
    /// query "" give base + db + "/collections/SKDecks/abc?&amp;apiKey=" + key.
    /// </summary>
    private string GetCallUrl(Collection table, string docId, string query) {
        const string DOC_TOKEN = "%docId%";
        const string DOC_FORMAT = "/{0}";

        const string QUERY_TOKEN = "%queryToken%";
        const string QUERY_FORMAT = "?{0}&";

        // Base URL, database name and key come from PlayfabTitleData.Settings, so those settings
        // have to be loaded before any URL is built.
        string url = PlayfabTitleData.Settings.MLabBaseUrl + PlayfabTitleData.Settings.MLabDBName + "/collections/" + table + DOC_TOKEN + QUERY_TOKEN + "apiKey=" + PlayfabTitleData.Settings.MLabKey;

        // A null or empty id leaves the path ending at the collection name, which is how the list
        // and count URLs address the whole collection.
        if (string.IsNullOrEmpty(docId)) {
            docId = string.Empty;
        } else {
            docId = string.Format(DOC_FORMAT, docId);
        }

        // The query is always wrapped as "?query&", so apiKey follows it; with query "sk=0&l=100"
        // the tail becomes "?sk=0&l=100&apiKey=" + key.
        query = string.Format(QUERY_FORMAT, query);

        return url.Replace(DOC_TOKEN, docId).Replace(QUERY_TOKEN, query);
    }

    /// <summary>
    /// Paging URL: offset goes into sk and limit into l, and an extra filter is appended after
    /// apiKey, for example offset 200 and limit 100 give sk=200&amp;l=100.
    /// </summary>
    public string GetUrl_ListDocuments(Collection table, int offset, int limit, string query = "") {
        string url = GetCallUrl(table, string.Empty, "sk=" + offset + "&l=" + limit);

        if (!string.IsNullOrEmpty(query)) {
            url += "&" + query;
        }

        return url;
    }

    /// <summary>
    /// Count URL built on the paging URL with offset and limit 0 plus c=true; the body of the reply
    /// is then parsed as a plain integer.
    /// </summary>
    public string GetUrl_DocumentsCount(Collection table, string query = "") {
        string url = GetUrl_ListDocuments(table, 0, 0, "&c=true");

        if (!string.IsNullOrEmpty(query)) {
            url += "&" + query;
        }

        return url;
    }

    /// <summary>
    /// Single-document URL used for GET, DELETE and PUT alike; only the HTTP method passed to
    /// MakeCall differs between them.
    /// </summary>
    public string GetUrl_GetDocument(Collection table, string id) {
        return GetCallUrl(table, id, string.Empty);
    }

#endregion

#region API

    /// <summary>
    /// Reports the collection size through success only when the reply body parses as an integer;
    /// any other body goes to fail with the text quoted.
    /// </summary>
    public void GetDocumentsCount(Collection table, string query, Action<int> success, Action<string> fail) {
        string url = GetUrl_DocumentsCount(table, query);

        StartCoroutine(
            MakeCall(
                url, "GET"
              , string.Empty
              , (string str) => {
                    // TryParse sets count to 0 when it fails, so it is reset to -1 to tell a parse
                    // failure apart from a real count of zero.
                    int count = -1;
                    if (!int.TryParse(str, out count)) count = -1;

                    if (count != -1) {
                        CustomExtensions.Call(success, count);
                    } else {
                        CustomExtensions.Call(fail, "Can't parse '" + str + "'");
                    }
                }

              , (string error) => {
                    CustomExtensions.Call(fail, error);
                }
            )
        );
    }

    /// <summary>
    /// Passes the raw body (a JSON array of documents) to success unparsed; callers wrap it with a
    /// container type to read it.
    /// </summary>
    public void GetDocuments(Collection table, int offset, int limit, string query, Action<string> success, Action<string> fail) {
        string url = GetUrl_ListDocuments(table, offset, limit, query);

        StartCoroutine(
            MakeCall(
                url, "GET"
              , string.Empty
              , (string str) => {
                    CustomExtensions.Call(success, str);
                }

              , (string error) => {
                    CustomExtensions.Call(fail, error);
                }
            )
        );
    }

    /// <summary>
    /// Success can also receive a not-found body rather than a document, because MakeCall routes
    /// such errors to success.
    /// </summary>
    public void GetDocument(Collection table, string id, Action<string> success, Action<string> fail) {
        string url = GetUrl_GetDocument(table, id);

        StartCoroutine(
            MakeCall(
                url, "GET"
              , string.Empty
              , (string str) => {
                    CustomExtensions.Call(success, str);
                }

              , (string error) => {
                    CustomExtensions.Call(fail, error);
                }
            )
        );
    }


    /// <summary>
    /// Ignores the response body; success fires whenever MakeCall takes its success path, including
    /// the not-found case.
    /// </summary>
    public void DeleteDocument(Collection table, string id, Action success, Action<string> fail) {
        string url = GetUrl_GetDocument(table, id);

        StartCoroutine(
            MakeCall(
                url, "DELETE"
              , string.Empty
              , (string str) => {
                    CustomExtensions.Call(success);
                }

              , (string error) => {
                    CustomExtensions.Call(fail, error);
                }
            )
        );
    }

    /// <summary>
    /// Writes through a PUT with u=true appended; notAllFields decides whether data replaces the
    /// document or only sets the given fields.
    /// </summary>
    public void UpdateDocument(Collection table, string id, string data, Action success, Action<string> fail, bool notAllFields) {
        string url = GetUrl_GetDocument(table, id);

        url += "&u=true";
        // Wrapping in $set changes only the listed fields, for example {"score":5} becomes
        // {"$set": {"score":5}} and leaves other fields untouched.
        if (notAllFields) {
            data = "{\"$set\": " + data + "}";
        }

        StartCoroutine(
            MakeCall(
                url, "PUT"
              , data
              , (string str) => {
                    CustomExtensions.Call(success);
                }

              , (string error) => {
                    CustomExtensions.Call(fail, error);
                }
            )
        );
    }

#endregion

    /// <summary>
    /// Sends one request, yields until it finishes, then calls exactly one of success or fail with
    /// the response text.
    /// </summary>
    private IEnumerator MakeCall(string url, string method, string data, Action<string> success, Action<string> fail) {
        DownloadHandler downloadHandler = new DownloadHandlerBuffer();
        UploadHandler uploadHandler = null;

        // An upload handler is created only when there is a body, so GET and DELETE go out without
        // a payload or content type.
        if (!string.IsNullOrEmpty(data)) {
            uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(data));
        }

        using UnityWebRequest req = new UnityWebRequest(url, method, downloadHandler, uploadHandler);

        if (uploadHandler != null) {
            req.uploadHandler.contentType = "application/json";
        }

        yield return req.Send();

        // A not-found reply counts as success so that callers can inspect the body themselves;
        // GetGamesWithoutDecks relies on this to detect missing decks.
        if (!string.IsNullOrEmpty(req.error)) {
            bool docNotFound = CloudScript.CheckIfDocumentNotFoundInMLab(req.downloadHandler.text);
            
            if (docNotFound) {
                CustomExtensions.Call(success, req.downloadHandler.text);
            } else {
                CustomExtensions.Call(fail, req.error + ", " + req.downloadHandler.text);
            }
        } else {
            CustomExtensions.Call(success, req.downloadHandler.text);
        }
    }

}

//! Temp stuff
public class MLabTempStuff : SSingleton<MLabTempStuff> {

#region Attributes

    /// <summary>
    /// Shared count of requests still pending across every batch coroutine; each request adds one
    /// and each callback subtracts one, and the wait loops end when it hits zero.
    /// </summary>
    public int callsInProgress = 0;

    /// <summary>
    /// Running totals updated as pages arrive, so they can be read while a batch is still in
    /// progress.
    /// </summary>
    public int decksCount = 0;
    public int gamesCount = 0;

#endregion

#region API

    /// <summary>
    /// Errors are only logged, so callback never fires when the count request fails.
    /// </summary>
    public void GetDecksCount(Action<int> callback) {
        SSingleton<MLabCalls>.I.GetDocumentsCount(MLabCalls.Collection.SKDecks, string.Empty
          , delegate (int count) {
                CustomExtensions.Call(callback, count);
            }

          , delegate (string str) {
                Debug.LogError(str);
            }
        );
    }

    public void GetGamesCount(Action<int> callback) {
        SSingleton<MLabCalls>.I.GetDocumentsCount(MLabCalls.Collection.SKGames, string.Empty
          , delegate(int count) {
                CustomExtensions.Call(callback, count);
            }

          , delegate(string error) {
                Debug.LogError(error);
            }
        );
    }

    /// <summary>
    /// Fetches every deck in pages of 100, starting one request per frame and then waiting until
    /// all replies are in before calling back.
    /// </summary>
    public IEnumerator GetDeckIds(int totalDecksCount, Action<List<MLabDeck>> callback) {
        const int MAX_LIMIT = 100;
        int count = totalDecksCount;

        List<MLabDeck> decks = new List<MLabDeck>();

        // Reset here but not in the batches that take lists, so starting this while another batch
        // runs would distort both wait loops.
        callsInProgress = 0;
        decksCount = 0;

        DateTime startTime = DateTime.Now;

        // Ceiling division gives the page count: 250 decks give (250 + 99) / 100 = 3 calls at
        // offsets 0, 100 and 200, and 0 decks give none.
        int callsCount = (count + MAX_LIMIT - 1) / MAX_LIMIT;
        for (int i = 0; i < callsCount; i++) {
            callsInProgress++;
            SSingleton<MLabCalls>.I.GetDocuments(MLabCalls.Collection.SKDecks, MAX_LIMIT * i, MAX_LIMIT, string.Empty
              , delegate (string str) {
                    callsInProgress--;

                    // Replies can arrive in any order, so decks ends up grouped by page but not
                    // sorted by offset.
                    var container = Container<MLabDeck>.FromString(str);

                    foreach (MLabDeck curDeck in container.c) {
                        decks.Add(curDeck);
                        decksCount = decks.Count;
                    }
                }

              , delegate(string error) {
                    callsInProgress--;
                    Debug.LogError(error);
                }
            );

            yield return new WaitForEndOfFrame();
        }

        // Waits for every outstanding reply; a failed page only logs, so the result may hold fewer
        // decks than totalDecksCount.
        while (callsInProgress > 0) {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log(DateTime.Now.Subtract(startTime).TotalSeconds);

        Container<MLabDeck> decksContainer = new Container<MLabDeck>();
        decksContainer.c = decks;

        // The collected list is saved as JSON to a fixed local path before the callback,
        // overwriting any earlier file.
        System.IO.File.WriteAllText("D:/DecksToRemove.json", JsonUtility.ToJson(decksContainer));

        CustomExtensions.Call(callback, decks);
    }

    /// <summary>
    /// Collects the games of each given deck by filtering on deckId, one request per deck per
    /// frame, then waits for all replies.
    /// </summary>
    public IEnumerator GetGamesIds(List<MLabDeck> decks, Action<List<MLabGame>> callback) {
        List<MLabGame> games = new List<MLabGame>();
        DateTime startTime = DateTime.Now;

        foreach (MLabDeck curDeck in decks) {
            callsInProgress++;
            // The filter is built by inserting the raw deck id between quotes, so an id holding a
            // quote would break the query JSON.
            SSingleton<MLabCalls>.I.GetDocuments(MLabCalls.Collection.SKGames, 0, 0, "q={\"deckId\":\"" + curDeck._id + "\"}"
              , delegate(string str) {
                    callsInProgress--;

                    var container = Container<MLabGame>.FromString(str);

                    foreach (MLabGame curGame in container.c) {
                        games.Add(curGame);
                        gamesCount = games.Count;
                    }
                }

              , delegate(string error) {
                    callsInProgress--;
                    Debug.LogError(error);
                }
            );

            yield return new WaitForEndOfFrame();
        }

        while (callsInProgress > 0) {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log(DateTime.Now.Subtract(startTime).TotalSeconds);

        Container<MLabGame> gamesContainer = new Container<MLabGame>();
        gamesContainer.c = games;

        System.IO.File.WriteAllText("D:/GamesToRemove.json", JsonUtility.ToJson(gamesContainer));

        CustomExtensions.Call(callback, games);
    }

    /// <summary>
    /// Same paging scheme as GetDeckIds but over SKGames, collecting every game into one list and
    /// saving it to a separate file.
    /// </summary>
    public IEnumerator GetGamesIds(int totalGamesCount, Action<List<MLabGame>> callback) {
        const int MAX_LIMIT = 100;
        int count = totalGamesCount;

        List<MLabGame> games = new List<MLabGame>();

        callsInProgress = 0;
        gamesCount = 0;

        DateTime startTime = DateTime.Now;

        int callsCount = (count + MAX_LIMIT - 1) / MAX_LIMIT;
        for (int i = 0; i < callsCount; i++) {
            callsInProgress++;
            SSingleton<MLabCalls>.I.GetDocuments(MLabCalls.Collection.SKGames, MAX_LIMIT * i, MAX_LIMIT, string.Empty
              , delegate (string str) {
                    callsInProgress--;

                    var container = Container<MLabGame>.FromString(str);

                    foreach (MLabGame curGame in container.c) {
                        games.Add(curGame);
                        gamesCount = games.Count;
                    }
                }

              , delegate (string error) {
                    callsInProgress--;
                    Debug.LogError(error);
                }
            );

            yield return new WaitForEndOfFrame();
            // Logs the offset of the page just requested, giving progress in steps of 100.
            Debug.Log(MAX_LIMIT * i);
        }

        while (callsInProgress > 0) {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log(DateTime.Now.Subtract(startTime).TotalSeconds);

        Container<MLabGame> gamesContainer = new Container<MLabGame>();
        gamesContainer.c = games;

        System.IO.File.WriteAllText("D:/AllGames.json", JsonUtility.ToJson(gamesContainer));

        CustomExtensions.Call(callback, games);
    }

    /// <summary>
    /// Looks up each game's deck by id and keeps the games whose lookup returns an empty body or a
    /// not-found message.
    /// </summary>
    public IEnumerator GetGamesWithoutDecks(List<MLabGame> games, Action<List<MLabGame>> callback) {
        List<MLabGame> gamesWithoutDecks = new List<MLabGame>();
        DateTime startTime = DateTime.Now;

        int count = 0;

        foreach (MLabGame curgame in games) {
            callsInProgress++;
            SSingleton<MLabCalls>.I.GetDocument(MLabCalls.Collection.SKDecks, curgame.deckId
              , delegate(string str) {
                    callsInProgress--;

                    // Both the escaped and unescaped forms of the not-found message are checked,
                    // so the match holds whether or not the body arrives with its quotes escaped.
                    if (string.IsNullOrEmpty(str) || str.Contains("{ \\\"message\\\" : \\\"Document not found\\\"}")
                        || str.Contains("{ \"message\" : \"Document not found\"}")) {
                        Debug.Log("DETECTED " + str);
                        gamesWithoutDecks.Add(curgame);
                    }
                }

              , delegate(string error) {
                    callsInProgress--;
                    Debug.LogError(error);
                }
            );

            yield return new WaitForEndOfFrame();

            count++;
            // Progress is logged every 100 games, counted as requests are started rather than as
            // replies arrive.
            if (count % 100 == 0) {
                Debug.Log(count);
            }
        }

        while (callsInProgress > 0) {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log(DateTime.Now.Subtract(startTime).TotalSeconds);

        Container<MLabGame> gamesContainer = new Container<MLabGame>();
        gamesContainer.c = gamesWithoutDecks;

        // Uses the same output path as GetGamesIds(decks), so running both overwrites one result
        // with the other.
        System.IO.File.WriteAllText("D:/GamesToRemove.json", JsonUtility.ToJson(gamesContainer));

        CustomExtensions.Call(callback, gamesWithoutDecks);
    }

    /// <summary>
    /// Deletes each game by _id, one request per frame, then waits for all of them; failures are
    /// only logged and do not stop the loop.
    /// </summary>
    public IEnumerator DeleteGames(List<MLabGame> games, Action callback) {
        DateTime startTime = DateTime.Now;
        
        foreach (MLabGame curGame in games) {
            callsInProgress++;
            SSingleton<MLabCalls>.I.DeleteDocument(MLabCalls.Collection.SKGames, curGame._id
              , delegate() {
                    callsInProgress--;
                }

              , delegate(string error){
                    callsInProgress--;
                    Debug.LogError(error);
                }
            );

            yield return new WaitForEndOfFrame();
        }

        while (callsInProgress > 0) {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log(DateTime.Now.Subtract(startTime).TotalSeconds);

        CustomExtensions.Call(callback);
    }

    /// <summary>
    /// Same pattern as DeleteGames for the SKDecks collection; callback fires once all replies have
    /// arrived, whether or not each delete succeeded.
    /// </summary>
    public IEnumerator DeleteDecks(List<MLabDeck> decks, Action callback) {
        DateTime startTime = DateTime.Now;

        foreach (MLabDeck curDeck in decks) {
            callsInProgress++;
            SSingleton<MLabCalls>.I.DeleteDocument(MLabCalls.Collection.SKDecks, curDeck._id
              , delegate () {
                    callsInProgress--;
                }

              , delegate (string error) {
                    callsInProgress--;
                    Debug.LogError(error);
                }
            );

            yield return new WaitForEndOfFrame();
        }

        while (callsInProgress > 0) {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log(DateTime.Now.Subtract(startTime).TotalSeconds);

        CustomExtensions.Call(callback);
    }

#endregion

    /// <summary>
    /// Same wrapping as MLabContainer but parsed with Unity's JsonUtility, which cannot read a
    /// top-level JSON array on its own.
    /// </summary>
    [Serializable]
    public class Container<T> {
        public List<T> c;

        /// <summary>
        /// For "[{\"_id\":\"a\"}]" this parses { "c": [...] } and yields a list of one item whose
        /// _id is "a".
        /// </summary>
        public static Container<T> FromString(string _str) {
            string str = "{ \"c\": " + _str + "}";

            return JsonUtility.FromJson<Container<T>>(str);
        }
    }
}
