/*
 * Defines serializable quest definitions and per-player progress entries that point to a
 * definition by id. ActiveQuest looks up its Quest through PlayfabTitleData.Quests on every call.
 * If that data is missing, the lookup returns null and both checks return false. Lifetime
 * CountryPass quests are judged against the player's country progress rather than targetValue.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Quest
{
	public enum TimeType
	{
		None = 0,

		Daily = 1,
		Lifetime = 2
	}

	public enum Type
	{
		None = 0,

		CityPass = 1,
		TournamentWin = 2,
		TournamentPlay = 3,
		StarsGain = 4,
		CityPassThreeStars = 5,
		CountryPass = 6,
		AllKings = 7,
		MagicUse = 8
	}


	public string id;
	public TimeType timeType;
	public Type type;
	public int level;
	public int targetValue;

	public int reward_Magic;
	public int reward_Hints;

	public string name_key
	{
		get
		{
			// Builds the localisation key from the lower-cased enum name; for example, StarsGain
			// gives "quests_name.starsgain".
			return "quests_name." + type.ToString ().ToLower ();
		}
	}
}



[System.Serializable]
public class ActiveQuest
{
	public string targetQuestId;
	public int curValue;
	public bool isClaimed;



	public Quest GetQuest ()
	{
		if (PlayfabTitleData.Quests == null)
		{
			return null;
		}

		return PlayfabTitleData.Quests.GetQuest (this);
	}

	public bool IsReadyToClaim ()
	{
		if (isClaimed == true)
		{
			return false;
		}

		var quest = GetQuest ();
		if (quest != null)
		{
			if (quest.type == Quest.Type.CountryPass && quest.timeType == Quest.TimeType.Lifetime)
			{
				// Here curValue acts as a country index, so the quest is ready once any later
				// country has been opened.
				var lastOpenedCountryNum = PlayerProfile.WTProgress.GetLastOpenedCountryNum ();
				if (lastOpenedCountryNum > curValue)
				{
					return true;
				}
				else if (curValue == PlayerProfile.WTProgress.countriesProgress.Count - 1 && PlayerProfile.WTProgress.countriesProgress.Last ().Passed == true)
				{
					// At the last country no later one can open, so passing that country is what
					// completes the quest.
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				// Other quests are ready once progress reaches the target; for example, 5 of 5 is
				// ready.
				if (curValue >= quest.targetValue)
				{
					return true;
				}
			}
		}

		return false;
	}
	public bool IsAvailable ()
	{
		var quest = GetQuest ();
		if (quest != null)
		{
			if (quest.type == Quest.Type.CountryPass && quest.timeType == Quest.TimeType.Lifetime)
			{
				// An entry on the last country stays available until it is claimed, and one past
				// the country count is never available.
				if (curValue == PlayerProfile.WTProgress.countriesProgress.Count - 1)
				{
					return !isClaimed;
				}
				else if (curValue >= PlayerProfile.WTProgress.countriesProgress.Count)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}

		return false;
	}
}
