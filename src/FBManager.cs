/*
 * Wraps the Facebook Unity SDK for startup, login, logout, profile fetching, invites, hint gifts
 * and purchase or event logging, and links the Facebook account to the PlayFab player on a first
 * login. Init and Login add the caller's callbacks to events that the SDK callbacks InitCallback
 * and AuthCallback invoke and then reset to empty delegates, so the callbacks from one request do
 * not fire again on later ones. The Facebook id saved through SaveManager decides whether a login
 * is a first login, the same account or a changed account, and Logout clears it. Profile results
 * are written into PlayerProfile, which is saved only when a value changed.
 */
using Facebook.Unity;
using Facebook.MiniJSON;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Linq;

public  class  FBManager :  SSingleton<FBManager>
{
	/// <summary>
	/// Invoked after each successful SDK initialization; unlike the init events below it is never
	/// reset, so its subscribers stay attached.
	/// </summary>
	public  event  System.Action  OnInitCompleteAction =  () => { };

	/// <summary>
	/// Callbacks queued by Init while the SDK starts; both start as no-op delegates so Invoke needs
	/// no null check, and InitCallback resets them after use.
	/// </summary>
	event  System.Action  event_initSuccess =  () => { };
	event  System.Action  event_initFailed =  () => { };
	/// <summary>
	/// Login callbacks build up here until AuthCallback runs, which invokes one of them and then
	/// resets all three.
	/// </summary>
	public  event  System.Action  event_loginSuccess =  () => { };
	public  event  System.Action  event_loginFailed =  () => { };
	public  event  System.Action  event_loginChangeAccount =  () => { };
	public  event  System.Action  event_logout =  () => { };

	private  static  readonly  List<string> permissions = new  List<string>{
		"public_profile", "email", "user_friends"
	};

	/// <summary>
	/// True whenever an id was saved from an earlier login, even if the SDK is not initialized or
	/// logged in right now.
	/// </summary>
	public  static  bool  HaveSavedFBId
	{
		get
		{
			return !string.IsNullOrEmpty(SaveManager.GetPlayerFacebookId());
		}
	}
	public  bool  IsLoggedIn
	{
		get
		{
			return FB.IsInitialized && FB.IsLoggedIn;
		}
	}

	/// <summary>
	/// When the SDK is already initialized, success runs at once and fail is never used; otherwise
	/// both wait for InitCallback.
	/// </summary>
	public  void  Init(System.Action  success, System.Action  fail)
	{
		if(!FB.IsInitialized)
		{
			FB.Init(InitCallback, OnHideUnity);

			event_initSuccess += success;
			event_initFailed += fail;
		}
		else
		{
			FB.ActivateApp();

			if(success !=  null) success.Invoke();
		}
	}

	/// <summary>
	/// An existing SDK session calls success directly, skipping AuthCallback, so no saved-id
	/// comparison or PlayFab linking happens.
	/// </summary>
	public  void  Login(System.Action  success, System.Action  fail, System.Action  changeAccount)
	{
		if(FB.IsLoggedIn)
		{
			if(success !=  null) success.Invoke();
		}
		else
		{
			event_loginSuccess += success;
			event_loginFailed += fail;
			event_loginChangeAccount += changeAccount;

			FB.LogInWithReadPermissions(permissions, AuthCallback);
		}
	}
	/// <summary>
	/// Clearing the saved id makes the next login a first login again, so it will attempt PlayFab
	/// linking once more.
	/// </summary>
	public  void  Logout()
	{
		FB.LogOut();
		SaveManager.SetPlayerFacebookId(string.Empty);

		if(event_logout !=  null) event_logout.Invoke();

		LeaderboardsManager.TryGetLeaderboards();
	}

	void  InitCallback()
	{
		if(FB.IsInitialized)
		{
			FB.ActivateApp();

			event_initSuccess.Invoke();
			OnInitCompleteAction.Invoke();
		}
		else
		{
			Debug.LogError("Failed to Initialize the Facebook SDK");

			event_initFailed.Invoke();
		}

		event_initSuccess =  () => { };
		event_initFailed =  () => { };
	}

	/// <summary>
	/// Worked cases: no saved id means first login, a PlayFab link attempt, saving the id and
	/// success; saved "A" with token "B" saves "B" and fires changeAccount; saved "A" with token
	/// "A" fires success and saves nothing. Any result that leaves the SDK logged out fires the
	/// failed event.
	/// </summary>
	void  AuthCallback(ILoginResult result)
	{
		if(FB.IsLoggedIn)
		{
			AccessToken token =  AccessToken.CurrentAccessToken;
			string fbId =  AccessToken.CurrentAccessToken.UserId;

			bool isFirstLogin =  string.IsNullOrEmpty(SaveManager.GetPlayerFacebookId());
			bool accountChanged =  !isFirstLogin && fbId !=  SaveManager.GetPlayerFacebookId();

			Debug.LogWarning("isFirstLogin: " + isFirstLogin);
			Debug.LogWarning("accountChanged: " + accountChanged);

			// Runs after the link attempt whether PlayFab succeeded or failed, so a failed link
			// never blocks the login callbacks.
			System.Action  afterTryLinkAccount =  () =>
			{
				if(isFirstLogin || accountChanged)
				{
					SaveManager.SetPlayerFacebookId(fbId);
				}

				if(isFirstLogin)
				{
					event_loginSuccess.Invoke();
				}
				else
				if(accountChanged)
				{
					event_loginChangeAccount.Invoke();
				}
				else
				{
					event_loginSuccess.Invoke();
				}

				event_loginSuccess =  () => { };
				event_loginFailed =  () => { };
				event_loginChangeAccount =  () => { };
			};

			if(isFirstLogin)
			{
				System.Action  tryLinkAccount =  () =>
				{					
					// With ForceLink false, PlayFab does not take over a Facebook account already
					// linked to another player; that error still reaches afterTryLinkAccount.
					var request =  new LinkFacebookAccountRequest
					{
						AccessToken = token.TokenString,
						ForceLink =  false,
					};
					PlayFabClientAPI.LinkFacebookAccount(request, (rez) =>
					{
						Debug.Log("LinkFacebookAccount success");

						afterTryLinkAccount.Invoke();
					}, (error) =>
					{
						Debug.LogError(error.GenerateErrorReport());

						afterTryLinkAccount.Invoke();
					});
				};
				tryLinkAccount.Invoke();
			}
			else
			{
				afterTryLinkAccount.Invoke();
			}
		}
		else
		{
			Debug.LogError("User cancelled login");

			event_loginFailed.Invoke();

			event_loginSuccess =  () => { };
			event_loginFailed =  () => { };
			event_loginChangeAccount =  () => { };
		}
	}
	public  void  UpdateUserProfile()
	{
		GetProfile();
	}

	void  GetProfile()
	{
		FB.API("/me?fields=first_name", HttpMethod.GET, HandleGetProfileResult);
	}
	/// <summary>
	/// The name changes only when the Graph call succeeds with a non-empty first_name, while the id
	/// and avatar URL are taken from the current token in every case; saving happens only if one of
	/// the three differs from PlayerProfile.
	/// </summary>
	void  HandleGetProfileResult(IResult  result)
	{
		var changed =  false;

		if(result ==  null || result.Cancelled || !string.IsNullOrEmpty(result.Error) || string.IsNullOrEmpty(result.RawResult))
		{
			Debug.Log("Can't get profile from fb");
		}
		else
		{
			var name =  string.Empty;
			if(Facebook.Unity.Utilities.TryGetValue(result.ResultDictionary, "first_name", out name) && !string.IsNullOrEmpty(name))
			{
				if(PlayerProfile.PlayerName !=  name)
				{
					changed =  true;
				}

				PlayerProfile.PlayerName =  name;
			}
		}

		var fbId =  AccessToken.CurrentAccessToken.UserId;
		var url =  "https://graph.facebook.com/" + fbId + "/picture?type=square&height=200&width=200";

		if(fbId !=  PlayerProfile.FacebookId || url !=  PlayerProfile.AvatarUrl)
		{
			changed =  true;
		}

		PlayerProfile.FacebookId =  fbId;
		PlayerProfile.AvatarUrl =  url;

		if(changed)
		{
			PlayerProfile.SaveProfile();
			PlayerProfile.SaveWTProgress();
		}
	}

	/// <summary>
	/// successCallback runs only for a result with no error that was not cancelled.
	/// </summary>
	public  void  InviteFriends(System.Action  successCallback = null)
	{
		AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.InviteFriends, null);
		
		FacebookDelegate<IAppInviteResult> defaultHandler = delegate (IAppInviteResult result)
		{
			if(string.IsNullOrEmpty(result.Error) && !result.Cancelled && successCallback !=  null)
			{
				successCallback();
			}
		};

		FB.Mobile.AppInvite(new System.Uri("https://fb.me/YOUR_APP_LINK_ID"), null, defaultHandler);
	}

	void  OnHideUnity(bool  isGameShown)
	{
	}

	/// <summary>
	/// Opens a request dialog limited to app users, leaving out excludedIds, then maps the chosen
	/// Facebook ids to PlayFab ids and sends each mapped friend a gift of 10 hints.
	/// </summary>
	public  void  SendHintsToFriends(List<string>  excludedIds)
	{
		AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.SendHints, null);

		Debug.Log("excludedIds: " +  string.Join(", ", excludedIds.ToArray()));

		var Message =  "Gift!";
		var filters =  new List<object>();
		filters.Add("app_users");

		FB.AppRequest(Message, null, filters, excludedIds, null, null, "Select friends", (obj) =>
		{
			var result =  obj as  IAppRequestResult;
			
			Debug.Log(result.RawResult);
			// When the result has no recipient list, nothing is mapped or sent.
			if(result.To !=  null)
			{
				Debug.Log("To: " +  string.Join(", ", result.To.ToArray()));

				var request = new  GetPlayFabIDsFromFacebookIDsRequest();
				request.FacebookIDs = result.To.ToList();

				PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(request,
					(playfabRez) =>
					{
						Debug.Log("FBToPlayfab: " +  string.Join(", ", playfabRez.Data.Select(a => a.FacebookId + "-" + a.PlayFabId).ToArray()));

						foreach(var mapping in playfabRez.Data)
						{
							// The mapping covers every selected id, so excluded friends are
							// filtered again here.
							if(excludedIds.Contains(mapping.FacebookId))
							{
								continue;
							}

							MessagesManager.SendMessage(MessagesManager.MessageType.Gift, mapping.PlayFabId, mapping.FacebookId,
								MessagesManager.ContentType.Hints, 10, null, null);
						}
					},
					(error) =>
					{
						Debug.LogError(error.GenerateErrorReport());
					});
			}
		});
	}

	/// <summary>
	/// Reports the localized price, cast to float, with the store's currency code and the product
	/// id as the InAppId parameter.
	/// </summary>
	public  static  void  Purchased(Product  product)
	{		
		var logParams =  new Dictionary<string, object>();
		logParams.Add("InAppId", product.definition.id);

		Debug.Log("PURCHASED LOG TO FB");
		FB.LogPurchase((float)product.metadata.localizedPrice, product.metadata.isoCurrencyCode, logParams);
		Debug.Log("PURCHASED LOGGED");
	}

	public  static  void  LogAnalyticsEvent(string  eventName, Dictionary<string,  object>  parameters)
	{
		FB.LogAppEvent(eventName, null, parameters);
	}
	/// <summary>
	/// Adds _eventName and an optional _valueToSum into the given dictionary, which changes the
	/// caller's own dictionary, then posts it as a one-element JSON array to the app's activities
	/// edge with the current user's id.
	/// </summary>
	static  void  AppEventsLogEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters = null)
	{
		var eventParams =  (parameters !=  null) ? parameters : new  Dictionary<string, object>();
		eventParams.Add("_eventName", logEvent);
		if (valueToSum.HasValue) {
			eventParams.Add("_valueToSum", valueToSum.Value);
		}

		FacebookDelegate<IGraphResult> graphResponse =  null;

		FB.API(
			string.Format("{0}/activities", FB.AppId),
			HttpMethod.POST,
			graphResponse,
			new Dictionary<string, string> {
				{ "event", "CUSTOM_APP_EVENTS" },
				{ "application_tracking_enabled", "0" },
				{ "advertiser_tracking_enabled", "0" },
				{ "page_scoped_user_id", AccessToken.CurrentAccessToken.UserId },
				{ "custom_events", string.Format("[{0}]", Facebook.MiniJSON.Json.Serialize(eventParams)) }
			});
	}
}
