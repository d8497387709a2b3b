/*
 * Shown whenever the pinger reports a lost connection; it pauses a running game and lets the
 * player retry. At app start, OK returns to loading and logs in again. Otherwise OK starts a
 * waiting animation; after each 3-second wait, Update closes the popup and unpauses if the pinger
 * is connected, or brings the OK button back.
 */
using UnityEngine;

public class ConnectionFailedPopup : Popup 
{
	[SerializeField] GameObject waitingAnim;
	[SerializeField] GameObject buttonOK;

	float curWaitingTime;
	bool isWaiting;

	float waitingAnimTime = 3f;

	protected override void InitPopup()
    {
        base.InitPopup();
        // Subscribed once at init, so the popup reacts to connection loss even while hidden.
        SingleScript<Pinger>.I.connectionLostAction += ConnectionLost;
    }

	void ConnectionLost() 
	{
		Popup.ShowPopup(PopupType.ConnectionFailed, null);
	}

	public override void ShowPopup(object param) 
	{
		base.ShowPopup(param);
        if (ApplicationState.state == AppState.InGame && SingleScript<GameScript>.I.State == GameState.Play)
            SingleScript<GameScript>.I.PauseGame(false);
        Init();
	}

	private void Init()
	{
		buttonOK.SetActive(true);
		waitingAnim.SetActive(false);
		isWaiting = false;
		curWaitingTime = 0f;
	}

	private void Update()
	{
		if(isWaiting)
		{
			curWaitingTime += Time.deltaTime;

			if(curWaitingTime > waitingAnimTime)
			{
				if(SingleScript<Pinger>.I.Connected)
				{
					ClosePopup();
					if(SingleScript<GameScript>.I.State == GameState.Paused)
						SingleScript<GameScript>.I.UnpauseGame(ScreenUI.IsCurrent(ScreenType.Shop));
				}
				// Runs whether or not the connection returned, so a failed check restores the OK
				// button for another try.
				Init();
			}
		}
	}

	public void OkButton() 
	{
		SoundController.PlaySound(AudioClipName.cards_button_click01);
        if(ApplicationState.state == AppState.Start) 
		{
			ScreenUI.ChangeScreen(ScreenType.Loading);
			SingleScript<NetworkManager>.I.Login();
			ClosePopup();
		}
		else 
		{
			StartWaiting();
		}
	}

	private void StartWaiting()
	{
		isWaiting = true;
		buttonOK.SetActive(false);
		waitingAnim.SetActive(true);
	}
}
