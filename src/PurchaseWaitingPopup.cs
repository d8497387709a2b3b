/*
 * Shows a waiting state during a purchase and switches to success or failure when the static
 * purchase events fire; hidden instances ignore those events. While waiting, the event system is
 * disabled, which blocks input including Escape. Closing runs the Action passed to ShowPopup.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseWaitingPopup : Popup
{
	public enum ExitType { Game, Application};
	[SerializeField] GameObject state_Success, state_Fail, state_Waiting;
	Action closeCallback;

    protected override void InitPopup()
    {
        base.InitPopup();
		
        Purchaser.event_PurchaseFail += OnPurchaseFail;
        Purchaser.event_PurchaseSuccess += OnPurchaseSuccess;
    }

    public override void ShowPopup(object param)
    {
        base.ShowPopup(param);
		// A non-null param that is not an Action throws; with null, nothing runs on close.
		closeCallback = (Action)param;

		SetState(state_Waiting);
	}

	void SetState(GameObject state)
	{
		state_Success.SetActive(false);
		state_Fail.SetActive(false);
		state_Waiting.SetActive(false);
		state.SetActive(true);

		if (state == state_Waiting)
			SingleScript<EventSystemEnabler>.I.Disable();
		else
			SingleScript<EventSystemEnabler>.I.Enable();
	}

    private void OnPurchaseSuccess(Product product)
    {
        if (!gameObject.activeSelf) return;
		SetState(state_Success);
    }

    private void OnPurchaseFail(Product product)
    {
        if (!gameObject.activeSelf) return;
		SetState(state_Fail);
	}

    public override void ClosePopup()
    {
        base.ClosePopup();

		if (closeCallback != null) closeCallback();
	}
}
