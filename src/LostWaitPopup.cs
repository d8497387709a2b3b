/*
 * Fills a popup from a LostWaitPopupModel with a tournament or training layout. A countdown to the
 * matching unlock time closes the popup when it ends. A free or paid unlock panel is picked from
 * the remaining free tournament unlocks. The play button closes the popup and tries the matching
 * unlock, going on to the next screen on success or to the shop otherwise.
 */
using TMPro;
using UnityEngine;

public class LostWaitPopup : Popup
{

	[SerializeField] TextMeshProUGUI headerText;
	[SerializeField] TextMeshProUGUI hintText;
	[SerializeField] GameObject trainingStuff;
	[SerializeField] GameObject waitStuff;
	[SerializeField] GameObject lostStuff;
	[SerializeField] GameObject freeStuff;
	[SerializeField] GameObject paidStuff;
	[SerializeField] TextMeshProUGUI free_text;
	[SerializeField] TimerUI unlockTimer;
	[SerializeField] TextMeshProUGUI stoppedText;
	bool isTournament;
	

	public override void ShowPopup(object param)
	{
		base.ShowPopup(param);

		// Any other param type throws InvalidCastException; a null param casts to null and fails
		// on the next line.
		LostWaitPopupModel model = (LostWaitPopupModel)param;
		this.isTournament = model.isTournament;

		if (isTournament)
		{
			trainingStuff.SetActive(false);
			lostStuff.SetActive(model.lost);
			waitStuff.SetActive(!model.lost);

			headerText.text = Localization.Value("lostwait_popup.tournament", true);
			hintText.text = Localization.Value("lostwait_popup.tournamen_hint", true);

			unlockTimer.SetTimer(PlayerProfile.TournamentUnlockTime, 0, TimerFinished);
		}
		else
		{
			trainingStuff.SetActive(true);
			lostStuff.SetActive(false);
			waitStuff.SetActive(false);

			headerText.text = Localization.Value("lostwait_popup.training", true);
			hintText.text = Localization.Value("lostwait_popup.training_hint", true);

			unlockTimer.SetTimer(PlayerProfile.PracticeUnlockTime, 0, TimerFinished);
		}

		if (model.isTournament && model.lost)
		{
			// This is set only for a tournament loss, so in every other case the text keeps what
			// it last showed. The stage value is shown one-based, e.g. stage value 0 prints 1.
			stoppedText.text = string.Format(Localization.Value("lostwait_popup.tournament_desc", true), (int)model.stoppedStage + 1);
		}

		// With 0 or fewer free unlocks the paid panel shows instead; the label reads the count, a
		// space, then the localized word, e.g. "2 " plus that word.
		freeStuff.SetActive(PlayerProfile.FreeTournamentUnlocks > 0);
		paidStuff.SetActive(PlayerProfile.FreeTournamentUnlocks <= 0);
		free_text.text = PlayerProfile.FreeTournamentUnlocks + " " + Localization.Value("lostwait_popup.free", true);
	}

	void TimerFinished()
	{
		ClosePopup();
	}

	public void PlayClick()
	{
		SoundController.PlaySound(AudioClipName.cards_button_click01);
		if (isTournament)
		{
			ClosePopup();
			// On failure the shop screen opens, with the world tour screen passed as the second
			// argument.
			if (PlayerProfile.UnlockTournament(false) == true)
			{
				ShowPopup(PopupType.CityBriefing, null);
			}
			else
			{
				ScreenUI.ChangeScreen(ScreenType.Shop, ScreenType.WorldTour);
			}
		}
		else
		{
			ClosePopup();
			if (PlayerProfile.UnlockPractice(false) == true)
			{
				ScreenUI.ChangeScreen(ScreenType.Training, true);
			}
			else
			{
				ScreenUI.ChangeScreen(ScreenType.Shop, ScreenType.Start);
			}
		}

	}
}

public class LostWaitPopupModel
{
	public bool isTournament, lost;
	public TournamentStage stoppedStage;
}
