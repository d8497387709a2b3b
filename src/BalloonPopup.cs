/*
 * Shows the player's star progress toward unlocking the next country. The go button opens that
 * country only when there are enough stars and the last opened country is passed. ShowPopup
 * expects its param to be an Action, which OpenCountry calls after unlocking the country and
 * before closing the popup.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BalloonPopup : Popup
{
    [SerializeField] RectTransform openCountryProgress;
    [SerializeField] TextMeshProUGUI stars;
    [SerializeField] Button goButton;
    [SerializeField] Sprite activeGoButtonSprite;
    [SerializeField] Sprite activePressedGoButtonSprite;
    [SerializeField] Sprite inactiveGoButtonSprite;
    [SerializeField] Sprite inactivePressedGoButtonSprite;
    [SerializeField] TextMeshProUGUI prevCountryName;
    [SerializeField] TextMeshProUGUI nextCountryName;

    Action openedAction;

    public override void ShowPopup(object param)
    {
        base.ShowPopup(param);
        var starCount = PlayerProfile.WTProgress.StarCount;
        // If there is no star threshold for the country after the last opened one, there is
        // nothing to unlock, so the popup closes at once. For example, with 5 thresholds and last
        // opened country 4, 5 <= 5 closes it.
        if (PlayfabTitleData.Settings.StarsNeededForCountries.Count <= (PlayerProfile.WTProgress.GetLastOpenedCountryNum() + 1))
        {
            ClosePopup();
            return;
        }
        var starsNeeded = PlayfabTitleData.Settings.StarsNeededForCountries[PlayerProfile.WTProgress.GetLastOpenedCountryNum() + 1];
        stars.text = starCount + "/" + starsNeeded;
        // Fill fraction for the progress bar, capped at 1: 30 stars of 40 gives 0.75, and 50 of 40
        // gives 1.
        var progress = Mathf.Clamp01((float)starCount / (float)starsNeeded);
        openedAction = (Action)param;
        openCountryProgress.anchorMax = new Vector2(progress, openCountryProgress.anchorMax.y);
        // Clearing listeners first stops repeated shows from stacking OpenCountry calls, and it
        // leaves the button with no listener in the locked branch.
        goButton.onClick.RemoveAllListeners();

        prevCountryName.text = Localization.Value(SOSingleton<WTConfigProvider>.I.countries[PlayerProfile.WTProgress.GetLastOpenedCountryNum()].countryName);
        nextCountryName.text = Localization.Value(SOSingleton<WTConfigProvider>.I.countries[PlayerProfile.WTProgress.GetLastOpenedCountryNum() + 1].countryName);

        // Both conditions must hold: enough stars, and the last opened country is marked Passed.
        if ((starCount >= starsNeeded) && (PlayerProfile.WTProgress.countriesProgress[PlayerProfile.WTProgress.GetLastOpenedCountryNum()].Passed))
        {
            var spriteState1 = goButton.spriteState;
            spriteState1.pressedSprite = activePressedGoButtonSprite;
            goButton.spriteState = spriteState1;
            goButton.GetComponent<Image>().sprite = activeGoButtonSprite;
            goButton.onClick.AddListener(OpenCountry);
        }
        else
        {
            var spriteState2 = goButton.spriteState;
            spriteState2.pressedSprite = inactivePressedGoButtonSprite;
            goButton.spriteState = spriteState2;
            goButton.GetComponent<Image>().sprite = inactiveGoButtonSprite;
        }
    }

    public void OpenCountry()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        PlayerProfile.OpenNextCountry();
        // The caller is notified only after the profile has unlocked the country.
        openedAction();
        ClosePopup();
    }
}
