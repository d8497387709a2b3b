/*
 * Turns gameplay events into quest progress: each handler adds an amount to the active daily and
 * lifetime quest of the matching type and then saves. No progress is counted while quests are
 * force-disabled or until the second city of the first country has the Passed flag. The save still
 * runs in that case.
 */
using UnityEngine;

public static class QuestsManager
{
	public static bool QuestsForceDisabled = false;


	public static void HandleMagicUse ()
	{
		Debug.Log ("Q--HandleMagicUse");

		ChangeQuestStats (Quest.Type.MagicUse, 1);
	}
	public static void HandleTournamentPlayed ()
	{
		Debug.Log ("Q--HandleTournamentPlayed");

		ChangeQuestStats (Quest.Type.TournamentPlay, 1);
	}
	public static void HandleTournamentWon ()
	{
		Debug.Log ("Q--HandleTournamentWon");

		ChangeQuestStats (Quest.Type.TournamentWin, 1);
	}
	public static void HandleStarsGained (int stars)
	{
		Debug.Log ("Q--HandleStarsGained " + stars);

		ChangeQuestStats (Quest.Type.StarsGain, stars);
	}
	public static void HandleCityPassThreeStars (int country, int city)
	{
		Debug.Log ("Q--HandleCityPassThreeStars " + country + ", " + city);

		ChangeQuestStats (Quest.Type.CityPassThreeStars, 1);
	}
	public static void HandleCountryPass (int country)
	{
		Debug.Log ("Q--HandleCountryPass " + country);

		ChangeQuestStats (Quest.Type.CountryPass, country);
	}
	public static void HandleAllKings ()
	{
		Debug.Log ("Q--HandleAllKings");

		ChangeQuestStats (Quest.Type.AllKings, 1);
	}
	public static void HandleCityPass ()
	{
		Debug.Log ("Q--HandleCityPass");

		ChangeQuestStats (Quest.Type.CityPass, 1);
	}

	static void ChangeQuestStats (Quest.Type type, int val = 0)
	{
		ChangeQuestStats (type, Quest.TimeType.Daily, val);

		ChangeQuestStats (type, Quest.TimeType.Lifetime, val);

		PlayerProfile.SaveQuests ();
	}
	/// <summary>
	/// Does nothing when there is no container or no active quest of this type and time type.
	/// </summary>
	static void ChangeQuestStats (Quest.Type type, Quest.TimeType timeType, int val = 0)
	{
		if (IsQuestsEnabled == false)
		{
			return;
		}

		var questsContainer = PlayerProfile.ActiveQuests;
		if (questsContainer == null)
		{
			return;
		}

		var quest = questsContainer.GetQuest (type, timeType);

		if (quest == null)
		{
			return;
		}

		// The lifetime CountryPass quest counts only when the country number passed in equals the
		// quest's target value, for example a target of 3 counts HandleCountryPass(3) and ignores
		// HandleCountryPass(2). The daily one adds the country number itself.
		if (timeType == Quest.TimeType.Lifetime && type == Quest.Type.CountryPass)
		{
			var q = PlayfabTitleData.Quests.GetQuest (quest.targetQuestId);
			if (q.targetValue == val)
			{
				quest.curValue += val;
			}
		}
		else
		{
			quest.curValue += val;
		}
	}

	public static bool IsQuestsEnabled
	{
		get
		{
			if (QuestsForceDisabled)
			{
				return false;
			}

			// Checks the Passed bit of the progress flags for country 0, city 1; other bits set in
			// the same value do not matter.
			var cityProgress = PlayerProfile.WTProgress.countriesProgress [0].citiesProgress [1];
			return (cityProgress & WTCityProgressState.Passed) == WTCityProgressState.Passed;
		}
	}
}
