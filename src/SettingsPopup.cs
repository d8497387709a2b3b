/*
 * Mirrors the sound and music flags from SoundController into paired enabled and disabled objects
 * and toggles them through SoundController. It also opens the privacy policy page or a support
 * mail. The logout button shows only while FBManager exists and reports a login, and it is
 * rechecked on each show and on FBManager's logout event.
 */
using UnityEngine;

public class SettingsPopup : Popup
{
	[SerializeField] GameObject soundEnabled, soundDisabled;
	[SerializeField] GameObject musicEnabled, musicDisabled;
	[SerializeField] GameObject btn_SoundEnabled, btn_SoundDisabled;
	[SerializeField] GameObject btn_MusicEnabled, btn_MusicDisabled;
	[SerializeField] GameObject btn_fbLogout;

	bool music, sound;
	public SettingsPopup() { }

	const string PRIVACY_POLICY_URL = "http://policy.example/policy.txt";
	const string SUPPORT_CONTENT = "Problem description. Thank you for contacting us!";

	protected override void InitPopup()
	{
		base.InitPopup();

		SSingleton<FBManager>.I.event_logout += CheckFBState;
	}

	public override void ShowPopup(object param)
	{
		base.ShowPopup(param);

		// The flags are reloaded on every show, so the toggles start from the controller's current
		// state.
		music = SoundController.CanPlayMusic;
		sound = SoundController.CanPlaySounds;
		ChangeMusicIcon();
		ChangeSoundIcon();
		CheckFBState();
	}

	void CheckFBState()
	{
		// Exists is checked first so the button is hidden when no FBManager instance is present.
		if (SSingleton<FBManager>.Exists && SSingleton<FBManager>.I.IsLoggedIn)
		{
			btn_fbLogout.SetActive(true);
		}
		else
		{
			btn_fbLogout.SetActive(false);
		}
	}

	public void ChangeSound()
	{
		SoundController.PlaySound(AudioClipName.cards_button_click01);
		sound = !sound;
		SoundController.SwitchSounds(sound);
		ChangeSoundIcon();
	}

	public void ChangeMusic()
	{
		SoundController.PlaySound(AudioClipName.cards_button_click01);
		music = !music;
		SoundController.SwitchMusic(music);
		ChangeMusicIcon();
	}

	public void PrivacyPolicy()
	{
		SoundController.PlaySound(AudioClipName.cards_button_click01);
		Application.OpenURL(PRIVACY_POLICY_URL);
	}

	public void CustomerCare()
	{
		SoundController.PlaySound(AudioClipName.cards_button_click01);
		Mailer.Send(SUPPORT_CONTENT);
	}

	void ChangeMusicIcon()
	{
		musicEnabled.SetActive(music);
		musicDisabled.SetActive(!music);
		btn_MusicEnabled.SetActive(music);
		btn_MusicDisabled.SetActive(!music);
	}

	void ChangeSoundIcon()
	{
		soundEnabled.SetActive(sound);
		soundDisabled.SetActive(!sound);
		btn_SoundEnabled.SetActive(sound);
		btn_SoundDisabled.SetActive(!sound);
	}


	public void Btn_FBLogout()
	{
		
		SSingleton<FBManager>.I.Logout();
		// The button is hidden directly here as well as by the logout event handler.
		btn_fbLogout.SetActive(false);

	}
}
