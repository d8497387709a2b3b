/*
 * Asks the player to finish the game, with a 30-second countdown that closes the popup when it
 * runs out. Close stops the countdown before closing.
 */
using UnityEngine;

public class EndGamePopup : Popup 
{
	[SerializeField] CountdownText warning;

	public override void ShowPopup(object param) 
	{
		base.ShowPopup(param);
		warning.StartCountdown(30, Localization.Value("endgame_popup.timer"), "", false, ClosePopup);
	}

	public void Close() 
	{
		warning.StopAllCoroutines();
		CloseButton();
	}

	public void FinishGame() 
	{
		SingleScript<GameScript>.I.PlayerFinishedGame();
		Close();
	}
		
    protected virtual void EscapeButtonPressed()
    {
		Close();
    }
}
