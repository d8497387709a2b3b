/*
 * Shows the end-of-game message in the player's or opponent's view and decides the final result.
 * The first ShowMessage picks a view and starts a 120-second countdown that ends in FinishGame. A
 * later call from the other side finishes at once. Initialize clears this state so the component
 * can be reused.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameEndingMessage : MonoBehaviour
{
	[SerializeField]
	GameEndingMessageView opponentView;
	[SerializeField]
	GameEndingMessageView playerView;

	GameEndingMessageView curView;
	/// <summary>
	/// Null means nothing has been shown since Initialize; otherwise it records which side showed
	/// first.
	/// </summary>
	bool? shown;

	bool first = false;

	public void Initialize ()
	{
		gameObject.SetActive (false);
		playerView.Hide ();
		opponentView.Hide ();
		shown = null;
	}

	public void ChangeMessage (bool win)
	{
		if (curView != null) {
			curView.ChangeText (win);
		}
	}

	public void ShowMessage (bool self, bool win)
	{
		if (shown != null) {
			if (shown.Value == self) {
				return;
			} else {
				FinishGame ();
				curView.StopTimer ();
				return;
			}
		}
		shown = self;
		gameObject.SetActive (true);

		first = self;

		if (self) {
			curView = playerView;
		} else {
			curView = opponentView;
		}
			
		curView.Show (win, 120f, FinishGame);
	}

	public void StopTimer ()
	{
		if (curView != null) {		
			Debug.Log ("STOP TIMER");
			curView.StopTimer ();
		}
	}

	public void FinishGame ()
	{
		if (!Pinger.I.Connected) {
			GameScript.I.FinishGame (true);
			ScreenUI.ChangeScreen (ScreenType.Start);
			return;
		}
		GameState result = GameScript.I.GameResult;

		GameScript.I.State = GameScript.I.GameResult;
		// A draw is awarded to whichever side showed the message first.
		if (result == GameState.Draw) {
			result = first ? GameState.PlayerWon : GameState.OpponentWon;
		}
		Popup.ShowPopup (PopupType.GameFinished, result);
	}
}
