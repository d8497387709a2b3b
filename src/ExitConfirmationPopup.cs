/*
 * Confirms leaving either the application or the current game, chosen by the ExitType passed to
 * ShowPopup. Leaving a game goes to the world tour for a tournament game and to the start screen
 * otherwise, reports the finish with false, then stops the ending timer and finishes the game.
 */
using UnityEngine;

public class ExitConfirmationPopup : Popup
{
	public enum ExitType { Game, Application }

	[SerializeField] GameObject exitGameStuff;
	[SerializeField] GameObject exitAppStuff;
	
	ExitType exitType;

	public override void ShowPopup(object param)
	{
		base.ShowPopup(param);

        // The param must be a boxed ExitType, or the cast throws.
        exitType = (ExitType)param;

        switch (exitType)
        {
            case ExitType.Application:
                exitGameStuff.SetActive(false);
                exitAppStuff.SetActive(true);
                break;

            case ExitType.Game:
                exitGameStuff.SetActive(true);
                exitAppStuff.SetActive(false);
				break;
        }
	}

	public void Exit() 
	{
		SoundController.PlaySound(AudioClipName.cards_button_click01);
		if(exitType == ExitType.Application) 
		{
			Application.Quit();
		}
		else if(exitType == ExitType.Game) 
		{
			if (SingleScript<GameScript>.I.isTournamentGame)
			{
				ScreenUI.ChangeScreen(ScreenType.WorldTour);
				PlayerProfile.TournamentFinished(false);
			}
			else
			{
				ScreenUI.ChangeScreen(ScreenType.Start);
				PlayerProfile.GameFinished(false);
			}

			SingleScript<GameScript>.I.StopGameEndingTimer();
			SingleScript<GameScript>.I.FinishGame(true);
			ClosePopup();
		}
	}
}
