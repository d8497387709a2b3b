/*
 * Briefing for the selected world-tour city. It shows which of the three stars are earned, the
 * rules for the first missing star, and the localized city name and description. Play closes it
 * and, unless the tutorial takes over, logs the start and opens the tournament screen. Close also
 * clears the pending tournament. PassCity writes a given star count straight into progress,
 * reports the city finished and returns to the world tour.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CityBriefingPopup : Popup 
{
    [SerializeField] GameObject[] activeStars;
    [SerializeField] TextMeshProUGUI cityName;
    [SerializeField] TextMeshProUGUI cityDesc;
    [SerializeField] TextMeshProUGUI rules;
    [SerializeField] GameObject testStuff;

    protected override void InitPopup()
    {
        base.InitPopup();
    }

    public override void ShowPopup(object param)
    {
        base.ShowPopup(param);

        var curCountryProgress = PlayerProfile.WTProgress.GetCountryProgress(PlayerProfile.curCountryNum);
        // citiesProgress holds bit flags, and each star object is shown when its flag bit is set.
        activeStars[0].SetActive((curCountryProgress.citiesProgress[PlayerProfile.curCityNum] & WTCityProgressState.Star1) != 0);
        activeStars[1].SetActive((curCountryProgress.citiesProgress[PlayerProfile.curCityNum] & WTCityProgressState.Star2) != 0);
        activeStars[2].SetActive((curCountryProgress.citiesProgress[PlayerProfile.curCityNum] & WTCityProgressState.Star3) != 0);

        var rulesSet = false;
        // Picks the rules for the lowest star not yet earned. With only Star1 earned, i = 1 is the
        // first inactive one, which gives the key "citybriefing_popup.rules_2". With all three
        // earned, the "done" text is used.
        for (var i = 0; i < activeStars.Length; i++)
        {
            if (!activeStars[i].activeSelf)
            {
                rules.text = Localization.Value("citybriefing_popup.rules_" + (i + 1));
                rulesSet = true;
                break;
            }
        }
        if (!rulesSet)
            rules.text = Localization.Value("citybriefing_popup.rules_done");

        var cityCountryName = SOSingleton<WTConfigProvider>.I.countries[PlayerProfile.curCountryNum].cities[PlayerProfile.curCityNum].cityName;
        // The same config name serves as the localization key for the city name and, with the
        // "CITY_DESC_" prefix, for its description.
        cityDesc.text = Localization.Value("CITY_DESC_" + cityCountryName);
        cityName.text = Localization.Value(cityCountryName);

    }
    public void PlayButton()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        // The popup closes before the tutorial check, so when the tutorial shows, no analytics
        // event is logged and the screen stays.
        ClosePopup();
        if (Tutorial.TryShowAfterFirstTraining(false))
            return;
        AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.StartCity, new Dictionary<string, object>() { { "CountryNum" , PlayerProfile.curCountryNum.ToString()}, { "CityNum", PlayerProfile.curCityNum.ToString() } });
        ScreenUI.ChangeScreen(ScreenType.Tournament, true);
    }

    public override void CloseButton() 
	{
		base.CloseButton();
        PlayerProfile.ClearWTTournament();
    }

    #region Cheat buttons

    public void WinButton()
    {
        
    }

    public void Star1Button()
    {

    }

    public void Star2Button()
    {

    }

    public void Star3Button()
    {

    }

    private void PassCity(int starsCount)
    {
        var countryProgress = PlayerProfile.WTProgress.GetCountryProgress(PlayerProfile.curCountryNum);
        // A count of 2 gives Passed | Star1 | Star2, and counts above 3 still set only the three
        // star flags.
        countryProgress.citiesProgress[PlayerProfile.curCityNum] = WTCityProgressState.Passed | (starsCount > 0 ? WTCityProgressState.Star1 : 0) | (starsCount > 1 ? WTCityProgressState.Star2 : 0) | (starsCount > 2 ? WTCityProgressState.Star3 : 0);
        // Marks the first starsCount star slots of the tournament before reporting the finish with
        // the value 1000.
        for (var i = 0; i < starsCount; i++)
            PlayerProfile.tournamentStars[i] = true;
        PlayerProfile.WorldTourCityFinished(1000);
        ClosePopup();
        ScreenUI.ChangeScreen(ScreenType.WorldTour, WorldTourScreen.curCountryNum);
    }
    #endregion
}
