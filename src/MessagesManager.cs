/*
 * Keeps the player's inbox of gift and ask messages. It merges messages fetched over HTTP from a
 * remote collection with locally saved ones, such as gifts the game grants itself. Remote messages
 * are queried by the player's PlayFab id in coroutines started on DeferredRun, cached in
 * RemoteMessages, and combined with the saved local list by CachedMessages. Each sent message is
 * also logged locally with its day, so FilterIds and GetExcludedFbIds can hide recipients who
 * already got a message of that type today. Deletion goes to the local save or the remote
 * collection depending on where the id is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.Networking;

public static class MessagesManager
{
	/// <summary>
	/// Record shared by remote JSON, the local save and the sent log; from holds the sender's
	/// PlayFab id or one of the two system tokens.
	/// </summary>
	[Serializable]
	public class MessageModel
	{
		/// <summary>
		/// IsSystem matches this as a prefix, so the daily reward token "SYSTEM_DAILY" also counts
		/// as a system sender.
		/// </summary>
		public readonly static string TOKEN_SYSTEM = "SYSTEM";

		public readonly static string TOKEN_DAILYREWARD = "SYSTEM_DAILY";

		/// <summary>
		/// Key of the message; new messages use a Guid string, and the remote PUT and DELETE
		/// address the document by this value.
		/// </summary>
		public string _id;

		public MessageType messageType;

		public string from;

		public string to;

		public string to_fbId;

		public ContentType contentType;

		public int count;

		/// <summary>
		/// Saved as a UTC date with no time part, which the same-day filters rely on.
		/// </summary>
		public DateTime date;

		public MessageModel()
		{
		}

		/// <summary>
		/// Copies every field but appends "1" to _id so the copy has a distinct key, e.g. "abc"
		/// becomes "abc1".
		/// </summary>
		public MessageModel(MessageModel model)
		{
			this._id = string.Concat(model._id, "1");
			this.messageType = model.messageType;
			this.from = model.from;
			this.to = model.to;
			this.to_fbId = model.to_fbId;
			this.contentType = model.contentType;
			this.count = model.count;
			this.date = model.date;
		}

		public bool IsDailyReward()
		{
			return this.from == MessagesManager.MessageModel.TOKEN_DAILYREWARD;
		}

		public bool IsSystem()
		{
			return this.from.StartsWith(MessagesManager.MessageModel.TOKEN_SYSTEM);
		}
	}

	/// <summary>
	/// Its field names match the fields asked for in the query's f parameter in
	/// GetPlayerVisualInfoCor, so the JSON fills them directly.
	/// </summary>
	public class PlayerVisualInfo
	{
		public string avatarURL;

		public int __badge;

		public string playerName;

		public PlayerVisualInfo()
		{
		}
	}

	public enum ContentType
	{
		Hints,
		Magic
	}

	public enum MessageType
	{
		Gift,
		Ask
	}

	/// <summary>
	/// Set by TryGetMessages so only one retrying fetch loop runs at a time; both its callbacks
	/// clear it.
	/// </summary>
	public static bool tryGetMessagesInProgress;

	/// <summary>
	/// Null until a fetch succeeds, which GetMessages takes as a reason to fetch.
	/// </summary>
	public static List<MessagesManager.MessageModel> RemoteMessages;

	public static event Action event_MessagesUpdated;

	/// <summary>
	/// Builds a new list on each read, remote first then local, so changing it touches neither
	/// source. Returns null only when nothing has been fetched and no local messages exist; a
	/// fetched empty list with no local messages gives an empty list.
	/// </summary>
	public static List<MessagesManager.MessageModel> CachedMessages
	{
		get
		{
			List<MessagesManager.MessageModel> messageModels = new List<MessagesManager.MessageModel>();
			if (MessagesManager.RemoteMessages != null)
			{
				messageModels.AddRange(MessagesManager.RemoteMessages);
			}
			if (MessagesManager.LocalMessages != null)
			{
				messageModels.AddRange(MessagesManager.LocalMessages);
			}
			if (messageModels.Count == 0 && MessagesManager.RemoteMessages == null)
			{
				return null;
			}
			return messageModels;
		}
	}

	/// <summary>
	/// Reads the save afresh on each access; edits to the returned list persist only through
	/// SaveLocalMessages.
	/// </summary>
	public static List<MessagesManager.MessageModel> LocalMessages
	{
		get
		{
			return MessagesManager.GetLocalMessages();
		}
	}

	/// <summary>
	/// Returns the ids that have had no message of msgType today, matching each id against both to
	/// and to_fbId. The sent log is pruned to today's entries first and written back only when
	/// something was dropped.
	/// </summary>
	public static List<string> FilterIds(List<string> ids, MessageType msgType)
	{
		string sendedMessagesInfo;
		List<MessagesManager.MessageModel> messageModels = null;
		sendedMessagesInfo = SaveManager.GetSendedMessagesInfo();
		if (string.IsNullOrEmpty(sendedMessagesInfo))
		{
			messageModels = new List<MessagesManager.MessageModel>();
		}
		else
		{
			messageModels = JsonWrapper.DeserializeObject<List<MessagesManager.MessageModel>>(sendedMessagesInfo);
		}
		int count = messageModels.Count;
		// A record dated yesterday gives TotalDays 1 and is dropped; one dated today gives 0 and
		// stays, since dates are saved without a time part.
		messageModels = (
			from a in messageModels
			where DateTime.UtcNow.Date.Subtract(a.date).TotalDays == 0
			select a).ToList<MessagesManager.MessageModel>();
		if (count != messageModels.Count)
		{
			sendedMessagesInfo = JsonWrapper.SerializeObject(messageModels);
			SaveManager.SetSendedMessagesInfo(sendedMessagesInfo);
		}
		return (
			from a in ids
			where !messageModels.Any<MessagesManager.MessageModel>((MessagesManager.MessageModel b) => b.messageType == msgType && (b.to == a || b.to_fbId == a))
			select a).ToList<string>();
	}

	/// <summary>
	/// With force, or before any successful fetch, starts a remote fetch; otherwise answers at once
	/// with CachedMessages. An empty MLabKey setting fails without a request.
	/// </summary>
	public static void GetMessages(Action<List<MessagesManager.MessageModel>> success, Action fail, bool force = false)
	{
		if (force || MessagesManager.RemoteMessages == null)
		{
			if (string.IsNullOrEmpty(PlayfabTitleData.Settings.MLabKey))
			{
				if (fail != null)
				{
					fail();
				}
				return;
			}
			DeferredRun.I.StartCoroutine(MessagesManager.GetMessagesCor(success, fail));
		}
		else
		{
			if (success != null)
			{
				success(MessagesManager.CachedMessages);
			}
			return;
		}
	}

	private static List<MessagesManager.MessageModel> GetLocalMessages()
	{
		return SaveManager.GetLocalMessagesInfo();
	}

	/// <summary>
	/// The first yield defers the work to the next frame; the query selects documents whose to
	/// field equals the current player's PlayFab id.
	/// </summary>
	private static IEnumerator GetMessagesCor(Action<List<MessagesManager.MessageModel>> success, Action fail)
	{
		yield return null;
		string str = string.Concat(new string[] { PlayfabTitleData.Settings.MLabBaseUrl, PlayfabTitleData.Settings.MLabDBName, "/collections/SKMessages?q={\"to\": \"", SingleScript<NetworkManager>.I.PlayFabId, "\"}&apiKey=", PlayfabTitleData.Settings.MLabKey });
		using WWW www = new WWW(str);
		// Polls once per frame until the download completes.
		while (!www.isDone)
		{
			yield return new WaitForEndOfFrame();
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("GetMessages error " + www.error);
			if (fail != null)
			{
				fail();
			}
			yield break;
		}
		else
		{
			Debug.Log(string.Concat("GetMessages rez:'", www.text, "'"));
			string text = www.text;
			if (text == null)
			{
				Debug.LogError("GetMessages returned null");
				if (fail != null)
				{
					fail();
				}
				yield break;
			}
		}
		// The fetched list replaces RemoteMessages before any callback runs, so CachedMessages
		// reflects the new data.
		List<MessagesManager.MessageModel> messageModels = JsonWrapper.DeserializeObject<List<MessagesManager.MessageModel>>(www.text);
		MessagesManager.RemoteMessages = messageModels;
		if (success != null)
		{
			List<MessagesManager.MessageModel> cachedMessages = MessagesManager.CachedMessages;
			// Only when a success callback is given: keeps the first daily reward in the merged
			// list and deletes every later one, e.g. with three, the second and third go. A local
			// one is removed from the save; a remote one leaves RemoteMessages and a DELETE is
			// sent.
			bool flag = false;
			for (int i = 0; i < cachedMessages.Count; i++)
			{
				if (cachedMessages[i].IsDailyReward())
				{
					if (flag)
					{
						MessagesManager.DeleteMessage(cachedMessages[i]._id, null, null);
					}
					else
					{
						flag = true;
					}
				}
			}
			// CachedMessages is read again so the caller gets the list after those deletions.
			success(MessagesManager.CachedMessages);
		}
		// Listeners are told of the fetch even when no success callback was passed.
		if (MessagesManager.event_MessagesUpdated != null)
		{
			MessagesManager.event_MessagesUpdated();
		}
	}

	/// <summary>
	/// Fetches the avatar, badge and name of one user by id, asynchronously.
	/// </summary>
	public static void GetPlayerVisualInfo(string id, Action<MessagesManager.PlayerVisualInfo> success, Action fail)
	{
		DeferredRun.I.StartCoroutine(MessagesManager.GetPlayerVisualInfoCor(id, success, fail));
	}

	private static IEnumerator GetPlayerVisualInfoCor(string id, Action<MessagesManager.PlayerVisualInfo> success, Action fail)
	{
		yield return null;
		// Queries the users collection by _id and asks for only the three display fields.
		string str = string.Concat(new string[] { PlayfabTitleData.Settings.MLabBaseUrl, PlayfabTitleData.Settings.MLabDBName, "/collections/SKUsers?q={\"_id\": \"", id, "\"}&f={\"avatarURL\": 1, \"__badge\": 1, \"playerName\": 1}&apiKey=", PlayfabTitleData.Settings.MLabKey });
		using WWW www = new WWW(str);
		while (!www.isDone)
		{
			yield return new WaitForEndOfFrame();
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("GetPlayerVisualInfo error " + www.error);
			if (fail != null)
			{
				fail();
			}
			yield break;
		}
		else
		{
			Debug.Log(string.Concat("GetPlayerVisualInfo ", id, " rez:'", www.text, "'"));
			string text = www.text;
			if (text == null)
			{
				Debug.LogError("GetPlayerVisualInfo returned null");
				if (fail != null)
				{
					fail();
				}
				yield break;
			}
		}
		MessagesManager.PlayerVisualInfo[] playerVisualInfoArray = JsonWrapper.DeserializeObject<MessagesManager.PlayerVisualInfo[]>(www.text);
		// The reply is an array and only its first element is used; an empty array, a null first
		// element or a missing success callback all route to fail.
		if (playerVisualInfoArray != null && playerVisualInfoArray.Length > 0 && playerVisualInfoArray[0] != null && success != null)
		{
			success(playerVisualInfoArray[0]);
		}
		else if (fail != null)
		{
			fail();
		}
	}

	/// <summary>
	/// Prunes the sent log to today's entries as FilterIds does, then returns to_fbId of each
	/// message of msgType sent today, duplicates included.
	/// </summary>
	public static List<string> GetExcludedFbIds(MessageType msgType)
	{
		string sendedMessagesInfo;
		List<MessagesManager.MessageModel> messageModels = null;
		sendedMessagesInfo = SaveManager.GetSendedMessagesInfo();
		if (string.IsNullOrEmpty(sendedMessagesInfo))
		{
			messageModels = new List<MessagesManager.MessageModel>();
		}
		else
		{
			messageModels = JsonWrapper.DeserializeObject<List<MessagesManager.MessageModel>>(sendedMessagesInfo);
		}
		int count = messageModels.Count;
		messageModels = (
			from a in messageModels
			where DateTime.UtcNow.Date.Subtract(a.date).TotalDays == 0
			select a).ToList<MessagesManager.MessageModel>();
		if (count != messageModels.Count)
		{
			sendedMessagesInfo = JsonWrapper.SerializeObject(messageModels);
			SaveManager.SetSendedMessagesInfo(sendedMessagesInfo);
		}
		return (
			from a in messageModels
			where a.messageType == msgType
			select a.to_fbId).ToList<string>();
	}

	/// <summary>
	/// Persists the whole list and notifies listeners; local changes in this class are saved
	/// through here.
	/// </summary>
	private static void SaveLocalMessages(List<MessagesManager.MessageModel> messages)
	{
		SaveManager.SetLocalMessagesInfo(messages);
		if (MessagesManager.event_MessagesUpdated != null)
		{
			MessagesManager.event_MessagesUpdated();
		}
	}

	/// <summary>
	/// Sends as the current player, using their PlayFab id as sender.
	/// </summary>
	public static void SendMessage(MessageType msgType, string to, string to_fbId, ContentType contentType, int count, Action success, Action fail)
	{
		MessagesManager.SendMessage(msgType, to, to_fbId, SingleScript<NetworkManager>.I.PlayFabId, contentType, count, success, fail);
	}

	/// <summary>
	/// Builds a message dated today (UTC) and PUTs it. Only after the server accepts it is it added
	/// to the sent log, which makes the recipient excluded for the rest of the day.
	/// </summary>
	private static void SendMessage(MessageType msgType, string to, string to_fbId, string from_PlayfabId, ContentType contentType, int count, Action success, Action fail)
	{
		if (string.IsNullOrEmpty(PlayfabTitleData.Settings.MLabKey))
		{
			if (fail != null)
			{
				fail();
			}
			return;
		}
		MessagesManager.MessageModel msg = new MessagesManager.MessageModel()
		{
			_id = Guid.NewGuid().ToString(),
			messageType = msgType,
			from = from_PlayfabId,
			contentType = contentType,
			to = to,
			to_fbId = to_fbId,
			count = count,
			date = DateTime.UtcNow.Date
		};
		Debug.Log(string.Concat(new object[] { "SendMessage ", msg.messageType, ", ", msg.to, ", ", msg.to_fbId }));
		DeferredRun.I.StartCoroutine(MessagesManager.SendMessageCor(msg, () => {
			List<MessagesManager.MessageModel> messageModels = null;
			string sendedMessagesInfo = SaveManager.GetSendedMessagesInfo();
			if (string.IsNullOrEmpty(sendedMessagesInfo))
			{
				messageModels = new List<MessagesManager.MessageModel>();
			}
			else
			{
				messageModels = JsonWrapper.DeserializeObject<List<MessagesManager.MessageModel>>(sendedMessagesInfo);
			}
			messageModels.Add(msg);
			string str = JsonWrapper.SerializeObject(messageModels);
			SaveManager.SetSendedMessagesInfo(str);
			if (success != null)
			{
				success();
			}
		}, fail));
	}

	/// <summary>
	/// Adds a gift addressed to the current player straight to the local save with no network call;
	/// daily rewards get the daily token as sender so GetMessagesCor can trim duplicates.
	/// </summary>
	public static void SendSelfGift(ContentType contentType, int count, bool isDailyReward = false)
	{
		MessagesManager.MessageModel msg = new MessagesManager.MessageModel()
		{
			_id = Guid.NewGuid().ToString(),
			messageType = MessageType.Gift,
			from = (isDailyReward ? MessagesManager.MessageModel.TOKEN_DAILYREWARD : MessagesManager.MessageModel.TOKEN_SYSTEM),
			contentType = contentType,
			to = SingleScript<NetworkManager>.I.PlayFabId,
			to_fbId = string.Empty,
			count = count,
			date = DateTime.UtcNow.Date
		};
		List<MessagesManager.MessageModel> messageModels = MessagesManager.GetLocalMessages();
		messageModels.Add(msg);
		MessagesManager.SaveLocalMessages(messageModels);
	}

	/// <summary>
	/// PUTs the JSON body to a URL ending in the message _id; failure is judged by a non-empty
	/// error string.
	/// </summary>
	private static IEnumerator SendMessageCor(MessagesManager.MessageModel msg, Action success, Action fail)
	{
		yield return null;
		string str = string.Concat(new string[] { PlayfabTitleData.Settings.MLabBaseUrl, PlayfabTitleData.Settings.MLabDBName, "/collections/SKMessages/", msg._id, "?apiKey=", PlayfabTitleData.Settings.MLabKey });
		using UnityWebRequest unityWebRequest = UnityWebRequest.Put(str, JsonWrapper.SerializeObject(msg));
		unityWebRequest.uploadHandler.contentType = "application/json";
		yield return unityWebRequest.Send();
		if (!string.IsNullOrEmpty(unityWebRequest.error))
		{
			if (fail != null)
			{
				fail();
			}
		}
		else if (success != null)
		{
			success();
		}
	}

	/// <summary>
	/// An id not found locally is treated as remote: it leaves RemoteMessages at once, before the
	/// DELETE finishes, so it stays hidden until the next fetch even if the request fails. A local
	/// deletion saves and calls success at once.
	/// </summary>
	public static void DeleteMessage(string messageId, Action success, Action fail)
	{
		List<MessagesManager.MessageModel> localMessages = MessagesManager.LocalMessages;
		if (!localMessages.Any<MessagesManager.MessageModel>((MessagesManager.MessageModel a) => a._id == messageId))
		{
			MessagesManager.RemoteMessages.RemoveAll((MessagesManager.MessageModel a) => a._id == messageId);
			DeferredRun.I.StartCoroutine(MessagesManager.DeleteMessageCor(messageId, success, fail));
		}
		else
		{
			localMessages.RemoveAll((MessagesManager.MessageModel a) => a._id == messageId);
			MessagesManager.SaveLocalMessages(localMessages);
			if (success != null)
			{
				success();
			}
		}
	}

	private static IEnumerator DeleteMessageCor(string messageId, Action success, Action fail)
	{
		yield return null;
		string str = string.Concat(new string[] { PlayfabTitleData.Settings.MLabBaseUrl, PlayfabTitleData.Settings.MLabDBName, "/collections/SKMessages/", messageId, "?apiKey=", PlayfabTitleData.Settings.MLabKey });
		using UnityWebRequest unityWebRequest = UnityWebRequest.Delete(str);
		yield return unityWebRequest.Send();
		// Here both network and HTTP errors count as failure.
		if (unityWebRequest.isNetworkError || unityWebRequest.isHttpError)
		{
			if (fail != null)
			{
				fail();
			}
		}
		else if (success != null)
		{
			success();
		}
	}

	/// <summary>
	/// Forces a fetch and, on failure, retries every 2 seconds through DeferredRun.Run until one
	/// succeeds; the flag stops overlapping loops.
	/// </summary>
	public static void TryGetMessages()
	{
		if (MessagesManager.tryGetMessagesInProgress)
		{
			return;
		}
		MessagesManager.tryGetMessagesInProgress = true;
		MessagesManager.GetMessages((List<MessagesManager.MessageModel> messages) => MessagesManager.tryGetMessagesInProgress = false, () => {
			MessagesManager.tryGetMessagesInProgress = false;
			DeferredRun.Run(2f, () => MessagesManager.TryGetMessages());
		}, true);
	}

	/// <summary>
	/// Raises event_MessagesUpdated on demand without changing any data.
	/// </summary>
	public static void Mess()
	{
		MessagesManager.event_MessagesUpdated();
	}
}
