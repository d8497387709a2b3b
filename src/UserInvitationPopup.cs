/*
 * Runs a popup where the user picks an avatar and a name, or logs in through Facebook instead.
 * ShowPopup builds one selectable avatar per sprite in a horizontal scroll row. OkButton sends the
 * typed name for checking, and NameChecked either saves it with the avatar or shows an error. Both
 * paths end in Finished, which closes the popup and runs the callback given to ShowPopup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UserInvitationPopup : Popup
{
	[SerializeField]
	private Transform avaPrefab;
	[SerializeField]
	private Transform scrollContainer;
	[SerializeField]
	private TMPro.TMP_InputField input;
	[SerializeField]
	private GameObject wrongName;
	[SerializeField]
	private GameObject existingName;
	[SerializeField]
	private GameObject greetings;

	private SelectingAvatar[] avatars;
	private int curSelected;
	private Action finishedAction;
	private int i;
	private List<string> names = new List<string> () {
		"AMELIA",
		"OLIVIA",
		"EMILY",
		"AVA",
		"ISLA",
		"JESSICA",
		"POPPY",
		"ISABELLA",
		"SOPHIE",
		"LEO",
		"RUBY",
		"LILY",
		"GRACE",
		"EVIE",
		"SOPHIA",
		"ELLA",
		"DANIEL",
		"CHLOE",
		"ISABELLE",
		"FREYA",
		"CHARLOTTE",
		"ALEXANDER",
		"DAISY",
		"PHOEBE",
		"MILLIE",
		"Eva",
		"Alice",
		"Lucy",
		"MAX",
		"Sofia",
		"Layla",
		"Lola",
		"Jake",
		"Dylan",
		"Molly",
		"Matilda",
		"Lilly",
		"Rosie",
		"Elizabeth",
		"Erin",
		"Freddie",
		"Lexi",
		"Ellie",
		"Hannah",
		"Finley",
		"Abigail",
		"Sebastian",
		"Summer",
		"Megan",
		"Jasmine"
	};

	public override void ShowPopup (object param)
	{
		ApplicationState.state = AppState.Login;
		base.ShowPopup (param);
		// The param must be an Action; it runs when the popup finishes.
		finishedAction = (Action)param;
		wrongName.SetActive (false);
		existingName.SetActive (false);
		avatars = new SelectingAvatar[AvatarSpritesContainer.I.avatars.Length];
		for (int i = 0; i < avatars.Length; i++) {
			Transform ava = Transform.Instantiate (avaPrefab);
			ava.SetParent (scrollContainer);
			// Items sit 200 units apart starting at x=120, so the item with index 2 is at 520.
			ava.localPosition = new Vector3 (120 + i * 200, 0f, 0f);
			SelectingAvatar selectingAvatar = ava.GetComponent<SelectingAvatar> ();
			selectingAvatar.Init (i);
			selectingAvatar.selectedAction += Selected;
			avatars [i] = selectingAvatar;
		}
		RectTransform rt = (RectTransform)scrollContainer;
		avatars [0].Select ();
		// The width fits every item: with 5 avatars it is 30 + 200*5 = 1030.
		rt.sizeDelta = new Vector2 (30 + 200 * avatars.Length, rt.sizeDelta.y);
	}

	private void Selected (int num)
	{
		// Clears the previous avatar's highlight only when a different one is chosen.
		if (curSelected != num) {
			avatars [curSelected].EnableSelection (false);
			curSelected = num;
		} 
	}

	public void OkButton ()
	{
		SoundController.PlaySound (AudioClipName.cards_button_click01);
		// The input stays disabled until NameChecked re-enables it, so the text cannot change
		// during the check.
		input.enabled = false;
		PlayerNameChecker.CheckName (input.text, NameChecked);
	}

	public void ConnectToFacebook ()
	{
		SoundController.PlaySound (AudioClipName.cards_button_click01);
		EventSystemEnabler.I.Disable ();
		FBManager.I.Init (() => {
			FBManager.I.Login (() => {
				// The success and third callbacks both subscribe FBConnected before requesting
				// login, so the arriving profile closes the popup.
				PlayerProfile.playerProfileGot += FBConnected;
				NetworkManager.I.LoginWithFacebookId ();
			}, () => {
				EventSystemEnabler.I.Enable ();
			}, () => {
				PlayerProfile.playerProfileGot += FBConnected;
				NetworkManager.I.LoginWithFacebookId ();
			});
		}, () => {
			EventSystemEnabler.I.Enable ();
		});
	}

	void FBConnected ()
	{
		// Unsubscribes so that a later profile fetch does not finish the popup again.
		PlayerProfile.playerProfileGot -= FBConnected;
		Debug.Log ("LOGIN INVITATION");
		EventSystemEnabler.I.Enable ();
		Finished ();
	}

	public void NameChecked (string checkedName, PlayerNameChecker.CheckResult result)
	{
		input.enabled = true;
		if (result == PlayerNameChecker.CheckResult.CanUse) {
			// The avatar is stored as its index in text form, for example "3".
			PlayerProfile.AvatarUrl = curSelected.ToString ();
			PlayerProfile.PlayerName = checkedName;
			PlayfabUserDataManager.CheckPlayerDisplayName ();
			PlayerProfile.SetAvatarSprite (avatars [curSelected].AvaSprite);
			SaveManager.SetInvitationShown (true); 
			Finished ();
			ApplicationState.state = AppState.InGame;
		} else {
			greetings.SetActive (false);
			input.text = string.Empty;
			// Only one error label shows: the existing-name label for Exists, and the wrong-name
			// label for any other failure.
			existingName.SetActive (result == PlayerNameChecker.CheckResult.Exists);
			wrongName.SetActive (result != PlayerNameChecker.CheckResult.Exists);
		}
	}

	void Finished ()
	{
		ClosePopup ();
		finishedAction ();
	}

	/// <summary>
	/// This override is empty, so Escape does nothing in this popup.
	/// </summary>
	protected override void EscapeButtonPressed ()
	{
	}
}
