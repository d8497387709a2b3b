/*
 * Asks for a star rating when the rating step is not marked passed and the tournament win streak
 * reaches the title-data threshold. A rating of at least five stars opens the store page, and a
 * lower one opens a mail draft carrying the player id. Closing runs the caller's callback, and
 * dismissing resets the win streak.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RateAppPopup : Popup
{
	const int MIN_STARS_TO_OPEN_STORE = 5;

	const string GPStoreUrl = "https://play.google.com/store/apps/details?id=com.example.solitaire";
	const string AmazonStoreUrl = "http://www.amazon.com/gp/mas/dl/android?p=com.example.solitaire";
	const string IOSStoreUrl = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
	
	static string CurPlatformStoreUrl
	{
		get
		{
			return GPStoreUrl;
		}
	}

	public static bool CanOpen()
	{
		return SaveManager.GetRateAppPassed() == false && SaveManager.GetTournamentsWonInRow() >= PlayfabTitleData.Settings.RateApp_TournamentsWonInRowCount;
	}

	public static void TryOpen(System.Action callback)
	{
		if (CanOpen() == true)
		{
			ShowPopup(PopupType.RateApp, callback);
		}
		else
		{
			// When the popup is skipped the callback runs at once, so callers continue the same
			// way either way.
			if (callback != null) callback();
		}
	}

	public Sprite sprite_star_on, sprite_star_off;
	public List<Image> stars;

	private System.Action callback;
	int starsSelected;

	public override void ShowPopup(object param)
	{
		base.ShowPopup(param);

		callback = param as System.Action;
		// Preselects index 4, giving starsSelected 5, which already meets the store threshold.
		StarClicked(4);
	}

	public void RateButton()
	{
		SaveManager.SetRateAppPassed(true);
		SoundController.PlaySound(AudioClipName.cards_button_click01);
		ClosePopup();

		if (starsSelected >= MIN_STARS_TO_OPEN_STORE)
		{
			Application.OpenURL(CurPlatformStoreUrl);
		}
		else
		{
			string content = "User id: "+ SingleScript<NetworkManager>.I.PlayFabId + "\n\nYour opinion may  help us to improve our game. Please, write a review. Thank you very much!";
			DeviceMailer.WriteMail(DeviceMailer.SUPPORT_MAIL, "Rate Solitaire Together!", content);
		}
	}

	public override void ClosePopup()
	{
		base.ClosePopup();

		if (callback != null) callback();
	}

	public override void CloseButton()
	{
		base.CloseButton();
		// Escape also reaches here through EscapeButtonPressed, so dismissing by either route
		// requires a new streak before CanOpen is true again.
		SaveManager.SetTournamentsWonInRow(0);
	}

	public void StarClicked(int starInd)
	{
		// Example: StarClicked(2) gives 3 selected, lights images 0 to 2 and dims the rest. Since
		// 3 is below 5, RateButton would open the mail draft.
		starsSelected = starInd + 1;

		for (int c = 0; c <= starInd; c++)
			stars[c].sprite = sprite_star_on;

		for (int c = starInd + 1; c < stars.Count; c++)
			stars[c].sprite = sprite_star_off;
	}
}
