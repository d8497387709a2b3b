/*
 * Settings popup for solo play: on show it reads the current sound setting, the sound button
 * toggles it through SoundController and swaps the matching icons and buttons, and two more
 * buttons open the privacy policy page or send a support message.
 */
using UnityEngine;

public class SoloSettingsPopup : Popup
{
    private const string PRIVACY_POLICY_URL = "http://studio.example/policy.txt";

    private const string SUPPORT_CONTENT = "Problem description. Thank you for contacting us!";

    [SerializeField]
    private GameObject soundEnabled;
    [SerializeField]
    private GameObject soundDisabled;

    [SerializeField]
    private GameObject btn_SoundEnabled;
    [SerializeField]
    private GameObject btn_SoundDisabled;

    private bool sound;

    public override void ShowPopup(object param)
    {
        base.ShowPopup(param);
        sound = SoundController.CanPlaySounds;
        ChangeSoundIcon();
    }

    public void ChangeSound()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        // The local flag is flipped first so that SwitchSounds and the icons both get the same new
        // value.
        sound = !sound;
        SoundController.SwitchSounds(sound);
        ChangeSoundIcon();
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

    /// <summary>
    /// Exactly one object of each enabled/disabled pair stays active, matching the local sound
    /// flag.
    /// </summary>
    private void ChangeSoundIcon()
    {
        soundEnabled.SetActive(sound);
        soundDisabled.SetActive(!sound);
        btn_SoundEnabled.SetActive(sound);
        btn_SoundDisabled.SetActive(!sound);
    }
}
