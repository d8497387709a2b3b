/*
 * Keeps the player's active quests (a rotating set of four dailies fed from a queue, and one
 * lifetime quest per type) and moves them forward against the quest definitions in
 * PlayfabTitleData. UpdateQuests is the entry point: it refreshes dailies, then lifetime chains,
 * saves once the profile is loaded, raises event_QuestsUpdated and schedules itself again for the
 * next daily rollover. ClaimQuest grants rewards and advances lifetime chains. Some lifetime steps
 * go through PlayerProfile.ActiveQuests rather than this instance, so the code assumes the two are
 * the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ActiveQuestsContainer
{
	public DateTime lastUpdateDate;

	public List<ActiveQuest> dailyQuests;

	public List<string> dailyQuestsQueue;

	public List<ActiveQuest> lifetimeQuests;

	public ActiveQuestsContainer ()
	{
		dailyQuests = new List<ActiveQuest> ();
		lifetimeQuests = new List<ActiveQuest> ();
		dailyQuestsQueue = new List<string> ();
	}



	public static event Action event_QuestsUpdated;



	/// <summary>
	/// Matches through each entry's quest definition, so an entry whose id no longer resolves in
	/// title data is never returned.
	/// </summary>
	public ActiveQuest GetQuest (Quest.Type type, Quest.TimeType timeType)
	{
		List<ActiveQuest> questList = null;
		if (timeType == Quest.TimeType.Daily)
		{
			questList = dailyQuests;
		}
		else
		{
			questList = lifetimeQuests;
		}

		if (questList == null || PlayfabTitleData.Quests == null)
		{
			return null;
		}

		return questList.FirstOrDefault (a => 
		{
			Quest quest = PlayfabTitleData.Quests.GetQuest (a);
			return quest != null && quest.type == type && quest.timeType == timeType;
		});
	}



	public void UpdateQuests ()
	{
		bool update = UpdateDailyQuests ();
		// The daily update runs first and the lifetime update sits left of ||, so both always run
		// even when the first already reported a change.
		update = UpdateLifetimeQuests () || update;

		if (update)
		{
			DeferredRun.Run (() => PlayerProfile.ProfileLoaded, () => 
			{
				PlayerProfile.SaveQuests ();
			});
		}

		event_QuestsUpdated.Call ();
		// The extra second puts the timer just past lastUpdateDate + 1 day, so UpdateByTimeNeeded
		// is already true when it fires.
		DeferredRun.Run ((float)TimeToNextUpdateByTime ().TotalSeconds + 1f, QuestsUpdate_Timer);
	}
	void QuestsUpdate_Timer ()
	{
		// While the quests popup is open the refresh is held back and retried once it closes, so
		// the list does not change under the player.
		if (Popup.CurrentPopupType == PopupType.Quests)
		{
			DeferredRun.Run (() => Popup.CurrentPopupType != PopupType.Quests,
				QuestsUpdate_Timer);
		}
		else
		{
			UpdateQuests ();
		}
	}

	/// <summary>
	/// Returns true when any lifetime entry was added or replaced, telling the caller a save is
	/// needed.
	/// </summary>
	bool UpdateLifetimeQuests ()
	{
		bool updated = false;

		if (PlayerProfile.ActiveQuests.lifetimeQuests == null)
		{
			PlayerProfile.ActiveQuests.lifetimeQuests = new List<ActiveQuest> ();
		}

		var questByTypes = GetLifeTimeQuestsByTypes ();
		if (questByTypes == null)
		{
			return updated;
		}
		foreach (var curType in questByTypes.Keys)
		{
			var curQuests = questByTypes [curType];

			var activeQuest = PlayerProfile.ActiveQuests.GetQuest (curType, Quest.TimeType.Lifetime);

			if (activeQuest == null)
			{
				activeQuest = new ActiveQuest ();
				activeQuest.targetQuestId = curQuests [0].id;
				activeQuest.isClaimed = false;
				activeQuest.curValue = 0;

				PlayerProfile.ActiveQuests.lifetimeQuests.Add (activeQuest);
				updated = true;
			}

			// An unclaimed entry stays as it is; only a claimed one moves on to the next step of
			// its chain.
			if (activeQuest != null && activeQuest.isClaimed == false)
			{
				continue;
			}

			Quest curQuest = PlayfabTitleData.Quests.GetQuest (activeQuest);
			// Picks the first definition in list order whose level is above the claimed one; if
			// there is none, the claimed entry stays as the end of the chain.
			Quest newQuest = curQuests.FirstOrDefault (a => a.type == curType && a.timeType == Quest.TimeType.Lifetime
			                                      && a.level > curQuest.level);

			if (newQuest != null)
			{
				var newAQuest = new ActiveQuest ();
				newAQuest.targetQuestId = newQuest.id;
				newAQuest.curValue = 0;
				newAQuest.isClaimed = false;

				PlayerProfile.ActiveQuests.lifetimeQuests.Add (newAQuest);
				PlayerProfile.ActiveQuests.lifetimeQuests.Remove (activeQuest);
				updated = true;
			}
		}

		updated = UpdateLifetimeCountryPassQuest () || updated;

		return updated;
	}



	/// <summary>
	/// The CountryPass lifetime entry is never swapped for another quest: once claimed, its
	/// curValue goes up by one and it is reopened, so curValue serves as a country index.
	/// </summary>
	public bool UpdateLifetimeCountryPassQuest ()
	{
		var aQuest = GetQuest (Quest.Type.CountryPass, Quest.TimeType.Lifetime);

		if (aQuest == null)
		{
			var quest = PlayfabTitleData.Quests.GetQuest (Quest.Type.CountryPass, Quest.TimeType.Lifetime, level: -1);
			var newAQuest = new ActiveQuest ();
			newAQuest.targetQuestId = quest.id;
			newAQuest.curValue = 0;
			newAQuest.isClaimed = false;

			PlayerProfile.ActiveQuests.lifetimeQuests.Add (newAQuest);
			return true;
		}
		else if (aQuest.isClaimed == false && aQuest.IsReadyToClaim () == false)
		{
			return false;
		}
		else if (aQuest.isClaimed == true)
		{
			aQuest.curValue += 1;
			aQuest.isClaimed = false;
			return true;
		}

		return false;
	}



	Dictionary<Quest.Type, List<Quest>> GetLifeTimeQuestsByTypes ()
	{
		if (PlayfabTitleData.Quests == null || PlayfabTitleData.Quests.quests == null)
		{
			return null;
		}

		var rez = new Dictionary<Quest.Type, List<Quest>> ();
		var quests = PlayfabTitleData.Quests.quests;
		foreach (var quest in quests)
		{
			// CountryPass is left out because UpdateLifetimeCountryPassQuest handles it on its
			// own.
			if (quest.timeType != Quest.TimeType.Lifetime || quest.type == Quest.Type.CountryPass)
			{
				continue;
			}

			if (rez.ContainsKey (quest.type) == false)
			{
				rez.Add (quest.type, new List<Quest> ());
			}

			var qs = rez [quest.type];
			qs.Add (quest);
			qs = qs.SortBy ((a, b) => a.level < b.level).ToList ();
		}


		return rez;
	}

	bool UpdateDailyQuests ()
	{
		bool updated = false;


		// lastUpdateDate is stored as today's midnight, so the next rollover falls 24 hours after
		// that, at the next midnight rather than 24 hours after the actual update.
		if (UpdateByTimeNeeded ())
		{
			updated = true;

			lastUpdateDate = DateTime.Now.Date;
			dailyQuests.Clear ();
		}

		if (dailyQuestsQueue == null || dailyQuestsQueue.Count < 4)
		{
			updated = true;
			RegenerateDailyQuestsQueue ();
		}

		// Takes ids from the front of the queue until four dailies exist; for example, after a
		// rollover clears all four, four ids are taken off the queue.
		while (dailyQuests.Count < 4)
		{
			var aQuest = new ActiveQuest ();
			aQuest.targetQuestId = dailyQuestsQueue [0];
			aQuest.curValue = 0;
			aQuest.isClaimed = false;
			dailyQuests.Add (aQuest);
			dailyQuestsQueue.RemoveAt (0);
			updated = true;
		}

		return updated;
	}

	/// <summary>
	/// Same refill as UpdateDailyQuests but with no date check, and lastUpdateDate is left alone,
	/// so the next timed rollover is not moved.
	/// </summary>
	public void TEMPFORCEUpdateDailyQuests ()
	{
		dailyQuests.Clear ();

		if (dailyQuestsQueue == null || dailyQuestsQueue.Count < 4)
		{
			RegenerateDailyQuestsQueue ();
		}

		while (dailyQuests.Count < 4)
		{
			var aQuest = new ActiveQuest ();
			aQuest.targetQuestId = dailyQuestsQueue [0];
			aQuest.curValue = 0;
			aQuest.isClaimed = false;
			dailyQuests.Add (aQuest);
			dailyQuestsQueue.RemoveAt (0);
		}

		DeferredRun.Run (() => PlayerProfile.ProfileLoaded, () => 
		{
			PlayerProfile.SaveQuests ();
		});

		event_QuestsUpdated.Call ();
	}

	public bool UpdateByTimeNeeded ()
	{
		return (DateTime.Now - lastUpdateDate).TotalHours >= 24;
	}

	public TimeSpan TimeToNextUpdateByTime ()
	{
		var nextUpdateDate = lastUpdateDate.AddDays (1);
		return nextUpdateDate - DateTime.Now;
	}

	/// <summary>
	/// Rebuilds the queue as groups of up to four quests in which no two share a type. The first
	/// group is seeded with the ids still left in the old queue. Each pick is random and is removed
	/// from the pool. When no quest of a new type is left, the partial group is still added and the
	/// loop ends, so the last group can hold fewer than four.
	/// </summary>
	void RegenerateDailyQuestsQueue ()
	{
		List<Quest> quests = PlayfabTitleData.Quests.quests.Where (a => a.timeType == Quest.TimeType.Daily).ToList ();
		List<Quest> curQuests = new List<Quest> ();
		if (dailyQuestsQueue != null)
		{
			curQuests = dailyQuestsQueue.Select (a => PlayfabTitleData.Quests.GetQuest (a)).ToList ();
		}

		dailyQuestsQueue = new List<string> ();

		while (quests.Count > 0)
		{
			while (curQuests.Count < 4)
			{
				var rndQuest = quests.Where (a => curQuests.Any (b => b.type == a.type) == false).RandomElement ();

				if (rndQuest == null)
				{
					quests.Clear ();
					break;
				}

				curQuests.Add (rndQuest);
				quests.Remove (rndQuest);
			}

			dailyQuestsQueue.AddRange (curQuests.Select (a => a.id));
			curQuests.Clear ();
		}
	}

	/// <summary>
	/// Ignores null or already-claimed entries. If the id does not resolve, the entry is still
	/// marked claimed and saved, but it gives no reward.
	/// </summary>
	public void ClaimQuest (ActiveQuest quest)
	{
		if (quest == null || quest.isClaimed == true)
		{
			return;
		}

		var q = PlayfabTitleData.Quests.GetQuest (quest);
		if (q != null)
		{
			if (q.reward_Magic > 0)
			{
				PlayerProfile.ChangeMagic (q.reward_Magic, false);
			}
			if (q.reward_Hints > 0)
			{
				PlayerProfile.AddHints (q.reward_Hints);
			}
		}
		quest.isClaimed = true;

		if (q != null && q.timeType == Quest.TimeType.Lifetime)
		{
			UpdateLifetimeQuests ();
		}

		PlayerProfile.SaveQuests ();
		event_QuestsUpdated.Call ();
	}

	/// <summary>
	/// Dailies come before lifetime entries in the result.
	/// </summary>
	public List<ActiveQuest> GetReadyToClaimQuests ()
	{
		var rez = new List<ActiveQuest> ();
		dailyQuests.Do (a => 
		{
			if (a.IsReadyToClaim ())
				rez.Add (a);
		});
		lifetimeQuests.Do (a => 
		{
			if (a.IsReadyToClaim ())
				rez.Add (a);
		});
		return rez;
	}
}
