/*
 * Runs the end-of-match screen. ShowPopup takes the GameState result and resets every score text
 * to zero. It then records the outcome in the profile, save data, quests and analytics, switches
 * the win/loss and tournament/training panels, and starts PointsCounter. PointsCounter fills the
 * three point rows one after another through RunPoints, which also adds to the shared running
 * totals; after a tournament win it starts a three-second countdown that ends in BackToTournament.
 * ShowPopup subscribes to the connection-lost event, and ConnectionLost and ClosePopup unsubscribe
 * from it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class GameFinishedPopup : Popup
{

	[SerializeField] GameObject playerAvaPrefab;
	[SerializeField] Transform playerAvaParent;
	[SerializeField] Transform opponentAvaParent;

	[SerializeField] GameObject won;
	[SerializeField] GameObject lost;
	[SerializeField] GameObject wonTournament;
	[SerializeField] GameObject wonTraining;

	[SerializeField] CountdownText tournamentCountdown;

	[SerializeField] TextMeshProUGUI playerTotalPointsText;
	[SerializeField] TextMeshProUGUI playerPointsText;
	[SerializeField] TextMeshProUGUI playerBonusPointsText;
	[SerializeField] TextMeshProUGUI playerAllKingsPointsText;
	[SerializeField] TextMeshProUGUI opponentTotalPointsText;
	[SerializeField] TextMeshProUGUI opponentPointsText;
	[SerializeField] TextMeshProUGUI opponentBonusPointsText;
	[SerializeField] TextMeshProUGUI opponentAllKingsPointsText;
	[SerializeField] TextMeshProUGUI cityName;
	[SerializeField] GameObject starsGO;
	[SerializeField] List<GameObject> activeStars;

	/// <summary>
	/// Created once in InitPopup and reused by every later ShowPopup.
	/// </summary>
	UIAvatar player, opponent;
	bool playerWon;
	bool isTournament;
	/// <summary>
	/// Running totals that all three RunPoints passes add to; ShowPopup zeroes them so each showing
	/// counts from zero.
	/// </summary>
	int playerTotalPoints;
	int opponentTotalPoints;

	GameState result;

	/// <summary>
	/// Summed over the games of one tournament by FinishedTournamentGame, reset when a Quater game
	/// finishes, and reported by FinishedCity.
	/// </summary>
	int tournamentFreeMagicSpent;
	int tournamentPaidMagicSpent;
	int tournamentHintsUsedCount;

	protected override void InitPopup()
	{
		base.InitPopup();
		player = Instantiate(playerAvaPrefab, playerAvaParent).GetComponent<UIAvatar>();
		player.SetType(UIAvatar.UIAvatarType.GameFinished);
		opponent = Instantiate(playerAvaPrefab, opponentAvaParent).GetComponent<UIAvatar>();
		opponent.SetType(UIAvatar.UIAvatarType.GameFinished);
	}

	public override void ShowPopup(object param)
	{
		base.ShowPopup(param);

		// Removed again in ConnectionLost and ClosePopup.
		SingleScript<Pinger>.I.connectionLostAction += ConnectionLost;

		// The parameter must be a boxed GameState, or the unboxing cast throws.
		result = (GameState)param;
		playerTotalPoints = 0;
		opponentTotalPoints = 0;
		playerTotalPointsText.text = "0";
		playerPointsText.text = "0";
		playerBonusPointsText.text = "0";
		playerAllKingsPointsText.text = "0";
		opponentTotalPointsText.text = "0";
		opponentPointsText.text = "0";
		opponentBonusPointsText.text = "0";
		opponentAllKingsPointsText.text = "0";

		tournamentCountdown.SetText("3");
		// At the quarter stage the stars from a previous tournament are hidden; later stages keep
		// the stars earned earlier in the same tournament.
		if (SingleScript<GameScript>.I.tournamentStage == TournamentStage.Quater)
		{
			activeStars.ForEach(g => g.SetActive(false));
		}

		player.SetPlayer(PlayerProfile.PlayerAvatarModel, false);
		opponent.SetPlayer(SingleScript<GameScript>.I.opponentAvaModel, false);

		isTournament = SingleScript<GameScript>.I.isTournamentGame;
		starsGO.SetActive(isTournament);
		cityName.gameObject.SetActive(isTournament);

		// Both calls run before the switch, so they happen for every result, Draw included.
		PlayerProfile.GameFinished(isTournament, result == GameState.Won);
		SingleScript<GameScript>.I.SaveGame(result);

		if (isTournament && SingleScript<GameScript>.I.tournamentStage == TournamentStage.Final && result == GameState.Won)
		{
			QuestsManager.HandleTournamentWon();
		}
		if (SingleScript<GameScript>.I.playerAllKings)
		{
			QuestsManager.HandleAllKings();
		}

		switch (result)
		{
			case GameState.Won:
				SoundController.PlaySound(AudioClipName.cards_win_game);
				playerWon = true;
				won.SetActive(true);
				lost.SetActive(false);
				if (isTournament)
				{
					wonTournament.SetActive(true);
					wonTraining.SetActive(false);

					cityName.text = Localization.Value(SOSingleton<WTConfigProvider>.I.countries[PlayerProfile.curCountryNum].cities[PlayerProfile.curCityNum].cityName, true);
					PlayerProfile.curTournamentPoints += SingleScript<GameScript>.I.PlayerPoints;

					// The stage's enum value is the star slot, so winning a stage without all
					// kings stores false there.
					PlayerProfile.tournamentStars[(int)SingleScript<GameScript>.I.tournamentStage] = SingleScript<GameScript>.I.playerAllKings;
					if (SingleScript<GameScript>.I.playerAllKings)
					{
						activeStars[(int)SingleScript<GameScript>.I.tournamentStage].SetActive(true);
					}

					// This runs before FinishedCity so the tournament totals FinishedCity reports
					// already include this game.
					FinishedTournamentGame(true);
					if (SingleScript<GameScript>.I.tournamentStage == TournamentStage.Final)
					{
						FinishedCity(true);

						//The player finished a city
						SaveManager.SetTournamentsWonInRow(SaveManager.GetTournamentsWonInRow() + 1);
						// A won final adds one to the win streak and passes the city's accumulated
						// points to the profile.
						PlayerProfile.WorldTourCityFinished(PlayerProfile.curTournamentPoints);
					}
				}
				else
				{
					AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.FinishPractice, new System.Collections.Generic.Dictionary<string, object> { { "IsWin", true } });

					wonTraining.SetActive(true);
					wonTournament.SetActive(false);
				}
				break;
			case GameState.Lost:
				SoundController.PlaySound(AudioClipName.cards_lose_game);
				playerWon = false;
				won.SetActive(false);
				lost.SetActive(true);

				if (isTournament)
				{
					// A loss at any stage ends the tournament, resets the streak to zero and
					// reports the city as lost.
					PlayerProfile.TournamentFinished(false);
					SaveManager.SetTournamentsWonInRow(0);

					FinishedTournamentGame(false);
					FinishedCity(false);
				}
				else
				{
					AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.FinishPractice, new System.Collections.Generic.Dictionary<string, object> { { "IsWin", false } });
				}
				break;
			case GameState.Draw:
				// Draw only logs; the panels and playerWon keep whatever state the previous
				// showing left.
				Debug.LogError("DRAW IS NOT AN OPTION");
				break;
		}
		StartCoroutine(PointsCounter());
	}

	void FinishedCity(bool isWin)
	{
		AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.FinishCity, new System.Collections.Generic.Dictionary<string, object>
			{ {"CountryNum", PlayerProfile.curCountryNum.ToString() },
				{"CityNum", PlayerProfile.curCityNum.ToString() },
				{"TournamentStage", SingleScript<GameScript>.I.tournamentStage.ToString() },
				{"IsWin", isWin },
				{"StarCount",PlayerProfile.tournamentStars.Count(star => star).ToString() },
				{"FreeMagicSpent", tournamentFreeMagicSpent },
				{"PaidMagicSpent", tournamentPaidMagicSpent },
				{"HintsUsedCount", tournamentHintsUsedCount } });
	}

	/// <summary>
	/// Adds this game's hints and magic to the tournament totals, starting fresh at the quarter
	/// stage, then logs the per-game values. Example: 2 hints in the quarter and 1 in the semi make
	/// 3. ClearMagicSpent comes last so the next game's profile counters start at zero.
	/// </summary>
	void FinishedTournamentGame(bool isWin)
	{
		if (SingleScript<GameScript>.I.tournamentStage == TournamentStage.Quater)
		{
			tournamentHintsUsedCount = 0;
			tournamentFreeMagicSpent = 0;
			tournamentPaidMagicSpent = 0;
		}
		tournamentHintsUsedCount += SingleScript<GameScript>.I.hintsUsedCount;
		tournamentFreeMagicSpent += PlayerProfile.freeMagicSpent;
		tournamentPaidMagicSpent += PlayerProfile.paidMagicSpent;
		AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.FinishTournamentGame, new System.Collections.Generic.Dictionary<string, object>
		{ {"CountryNum", PlayerProfile.curCountryNum.ToString() },
			{"CityNum", PlayerProfile.curCityNum.ToString() },
			{"TournamentStage", SingleScript<GameScript>.I.tournamentStage.ToString() },
			{"IsWin", isWin },
			{"AllKings", SingleScript<GameScript>.I.playerAllKings },
			{"FreeMagicSpent", PlayerProfile.freeMagicSpent },
			{"PaidMagicSpent", PlayerProfile.paidMagicSpent },
			{"HintsUsedCount", SingleScript<GameScript>.I.hintsUsedCount }  });

		PlayerProfile.ClearMagicSpent();
	}

	public void OkButtonPressed()
	{
		CloseButton();
		// Stops PointsCounter and RunPoints so they no longer write to the texts after closing.
		StopAllCoroutines();
		if (isTournament)
		{
			ScreenUI.ChangeScreen(ScreenType.WorldTour, null);
			// Both branches open the LostWait popup with lost set; the tournament one also passes
			// the stage where play stopped.
			ShowPopup(PopupType.LostWait, new LostWaitPopupModel() { isTournament = true, lost = true, stoppedStage = SingleScript<GameScript>.I.tournamentStage });
		}
		else
		{
			ScreenUI.ChangeScreen(ScreenType.Start, null);
			ShowPopup(PopupType.LostWait, new LostWaitPopupModel() { isTournament = false, lost = true });
		}
	}

	public void PlayAnotherTraining()
	{
		CloseButton();
		// If the tutorial shown after the first training appears, the player goes to the world
		// tour instead of another training game.
		if (Tutorial.TryShowAfterFirstTraining(true))
		{
			ScreenUI.ChangeScreen(ScreenType.WorldTour, null);
		}
		else
		{
			ScreenUI.ChangeScreen(ScreenType.Training, null);
		}
	}

	public override void CloseButton()
	{
		base.CloseButton();
	}

	/// <summary>
	/// Callback for the countdown after a tournament win. The screen change is wrapped in a
	/// callback so a tutorial can run first; if no tutorial is shown, it runs at once. A won final
	/// also marks the tournament finished.
	/// </summary>
	void BackToTournament()
	{
		CloseButton();
		var onTutorialEnded = new System.Action(() =>
		{
			if (SingleScript<GameScript>.I.isTournamentGame && SingleScript<GameScript>.I.tournamentStage == TournamentStage.Final)
			{
				PlayerProfile.TournamentFinished(true);
			}

			ScreenUI.ChangeScreen(ScreenType.Tournament, false);
		});

		if (!Tutorial.TryShowAfterGameInTournament(onTutorialEnded))
		{
			onTutorialEnded();
		}
		
	}

	/// <summary>
	/// Fills the rows in order: scored cards, then bonus (total minus cards minus all-kings
	/// points), then all-kings points. Example: PlayerPoints 30, 20 scored cards, all kings with
	/// AllKingsGotPoints 5 gives 20, then 5, then 5, and the total ends at 30.
	/// </summary>
	IEnumerator PointsCounter()
	{
		int targetPlayerPoints = SingleScript<GameScript>.I.PlayerScoredCardsCount;
		int targetOpponentPoints = SingleScript<GameScript>.I.OpponentScoredCardsCount;
		yield return StartCoroutine(RunPoints(targetPlayerPoints, targetOpponentPoints, playerPointsText, opponentPointsText));
		targetPlayerPoints = SingleScript<GameScript>.I.PlayerPoints - SingleScript<GameScript>.I.PlayerScoredCardsCount -
			(SingleScript<GameScript>.I.playerAllKings ? SingleScript<GameScript>.I.AllKingsGotPoints : 0);
		targetOpponentPoints = SingleScript<GameScript>.I.OpponentPoints - SingleScript<GameScript>.I.OpponentScoredCardsCount -
			(SingleScript<GameScript>.I.OpponentAllKings ? SingleScript<GameScript>.I.AllKingsGotPoints : 0);
		yield return StartCoroutine(RunPoints(targetPlayerPoints, targetOpponentPoints, playerBonusPointsText, opponentBonusPointsText));
		targetPlayerPoints = SingleScript<GameScript>.I.playerAllKings ? SingleScript<GameScript>.I.AllKingsGotPoints : 0;
		targetOpponentPoints = SingleScript<GameScript>.I.OpponentAllKings ? SingleScript<GameScript>.I.AllKingsGotPoints : 0;
		yield return StartCoroutine(RunPoints(targetPlayerPoints, targetOpponentPoints, playerAllKingsPointsText, opponentAllKingsPointsText));
		// Only a tournament win moves on by itself; every other result waits for a button or
		// Escape.
		if (isTournament && playerWon)
		{
			tournamentCountdown.StartCountdown(3, string.Empty, BackToTournament, false);
		}
	}

	/// <summary>
	/// Each tick moves each side up by at most 4, and the last step lands exactly on the target, so
	/// a target of 10 shows 4, 8, 10 over three ticks 0.1 s apart. When both targets are at or
	/// below zero the loop never runs and the texts keep "0".
	/// </summary>
	IEnumerator RunPoints(int playerTarget, int opponentTarget, TextMeshProUGUI playerText, TextMeshProUGUI opponentText)
	{
		int textSpeed = 4;
		int playerPoints = 0;
		int opponentPoints = 0;

		while (playerPoints < playerTarget || opponentPoints < opponentTarget)
		{
			if (playerTarget - playerPoints >= textSpeed)
			{
				playerPoints += textSpeed;
				playerTotalPoints += textSpeed;
			}
			else
			{
				playerTotalPoints += playerTarget - playerPoints;
				playerPoints = playerTarget;
			}
			if (opponentTarget - opponentPoints >= textSpeed)
			{
				opponentPoints += textSpeed;
				opponentTotalPoints += textSpeed;
			}
			else
			{
				opponentTotalPoints += opponentTarget - opponentPoints;
				opponentPoints = opponentTarget;
			}


			playerText.text = playerPoints.ToString();
			opponentText.text = opponentPoints.ToString();
			playerTotalPointsText.text = playerTotalPoints.ToString();
			opponentTotalPointsText.text = opponentTotalPoints.ToString();
			yield return new WaitForSeconds(0.1f);
		}
	}

	void ConnectionLost()
	{
		// Unsubscribes before Close so the handler runs once per showing.
		SingleScript<Pinger>.I.connectionLostAction -= ConnectionLost;

		Close();
	}

	public void Close()
	{
		SoundController.PlaySound(AudioClipName.cards_button_click01);
		ClosePopup();
		ScreenUI.ChangeScreen(ScreenType.Start, null);
	}

	public override void ClosePopup()
	{
		SingleScript<Pinger>.I.connectionLostAction -= ConnectionLost;
		// Every close that goes through here finishes the game.
		SingleScript<GameScript>.I.FinishGame(true);
		base.ClosePopup();
	}

	/// <summary>
	/// Escape after a loss works like the OK button, after a training win it closes to the start
	/// screen, and after a tournament win it does nothing, so the countdown carries on.
	/// </summary>
	protected override void EscapeButtonPressed()
	{
		if (result == GameState.Lost)
		{
			OkButtonPressed();
		}
		else if (!isTournament)
		{
			Close();
		}
	}
}
