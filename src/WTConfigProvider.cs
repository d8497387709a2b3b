/*
 * Holds a configured list of countries and their cities, and tracks a player's progress through
 * them as per-city flag values. WTProgress builds one WTCountryProgress per configured country
 * with every city Locked, then opens the first country, which unlocks its first city. Passing a
 * city records Passed and the stars earned, keeps stars from earlier passes and unlocks the next
 * city. Opening cities sends analytics events that locate the country by its position in the
 * player's current progress.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "WTConfigProvider", menuName = "Custom/WTConfigProvider", order = 0)]
public class WTConfigProvider : SOSingleton<WTConfigProvider>
{
    /// <summary>
    /// Order matters: progress lists are built and matched to these entries by index.
    /// </summary>
    public List<WTCountryConfig> countries;
}

[System.Serializable]
public class WTCountryConfig
{
    public string countryName;
    public List<WTCityConfig> cities;
}

[System.Serializable]
public class WTCityConfig
{
    public string cityName;
}

[System.Serializable]
public class WTCountryProgress
{
    public List<WTCityProgressState> citiesProgress;

    public WTCountryProgress()
    {
    }

    /// <summary>
    /// Creates one Locked entry per city; the country counts as open once its first entry changes.
    /// </summary>
    public WTCountryProgress(int count)
    {
        citiesProgress = new List<WTCityProgressState>();

        for (int i = 0; i < count; i ++)
        {
            citiesProgress.Add(WTCityProgressState.Locked);
        }
    }

    public bool Passed
    {
        // True when every city has the Passed flag; a country with no cities counts as passed.
        get { return citiesProgress.All(p => 0 != (p & WTCityProgressState.Passed)); }
    }

    public bool IsOpened()
    {
        // Only the first city is checked, so the country needs at least one city.
        return citiesProgress[0] != WTCityProgressState.Locked;
    }

    public void OpenCountry()
    {
        if (citiesProgress[0] == WTCityProgressState.Locked)
        {
            if (PlayerProfile.WTProgress != null)
            {
                // IndexOf matches this exact object, so a copy made by Clone is not found and only
                // a warning is logged; the first city is opened either way.
                int countryNum = PlayerProfile.WTProgress.countriesProgress.IndexOf(this);

                if (countryNum != -1)
                {
                    AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.NewCityOpened,
                        new Dictionary<string, object>() { { "CountryNum", countryNum.ToString() }, { "CityNum", 0 } });
                }
                else
                {
                    Debug.LogWarning("Country not exist");
                }
            }
            citiesProgress[0] = WTCityProgressState.Opened;
        }
    }

    public List<int> PassCity(int cityNum, bool[] stars)
    {
        if (cityNum >= citiesProgress.Count)
        {
            Debug.LogError("invalid city number: " + cityNum);
            return null;
        }

        WTCityProgressState curState = citiesProgress[cityNum];

        List<int> newStars = new List<int>();
        // Collects the indexes of stars set in this pass that the city did not hold before; stars
        // needs at least three entries.
        if (stars[0] && 0 == (citiesProgress[cityNum] & WTCityProgressState.Star1))
            newStars.Add(0);
        if (stars[1] && 0 == (citiesProgress[cityNum] & WTCityProgressState.Star2))
            newStars.Add(1);
        if (stars[2] && 0 == (citiesProgress[cityNum] & WTCityProgressState.Star3))
            newStars.Add(2);

        // The new state is Passed plus this pass's stars, and a city passed before gets its old
        // flags merged back so stars are never lost. For example, old Passed|Star1 with stars
        // false,true,false returns [1] and leaves Passed|Star1|Star2.
        citiesProgress[cityNum] = WTCityProgressState.Passed | (stars[0] ? WTCityProgressState.Star1 : 0) | (stars[1] ? WTCityProgressState.Star2 : 0) | (stars[2] ? WTCityProgressState.Star3 : 0);

        if (0 != (curState & WTCityProgressState.Passed))
            citiesProgress[cityNum] |= curState;

        //Если это не последний уровень и открыт не последний уровень.
        if (cityNum < citiesProgress.Count - 1 && citiesProgress[cityNum + 1] == WTCityProgressState.Locked)
        {
            AnalyticsManager.LogEvent(AnalyticsManager.AnalyticsEvents.NewCityOpened,
                new Dictionary<string, object>() { { "CountryNum", PlayerProfile.WTProgress.countriesProgress.IndexOf(this).ToString() }, { "CityNum", (cityNum + 1).ToString() } });
            citiesProgress[cityNum + 1] = WTCityProgressState.Opened;
        }

        return newStars;
    }

    public WTCityProgressState GetCityProgress(int cityNum)
    {
        return citiesProgress[cityNum];
    }

    /// <summary>
    /// Copies the flag values into a new list, so changes to the clone do not affect this country.
    /// </summary>
    public WTCountryProgress Clone()
    {
        WTCountryProgress rez = new WTCountryProgress();

        rez.citiesProgress = new List<WTCityProgressState>();

        for (int i = 0; i < citiesProgress.Count; i ++)
        {
            rez.citiesProgress.Add(citiesProgress[i]);
        }

        return rez;
    }
}

[System.Serializable]
public class WTProgress
{
    public List<WTCountryProgress> countriesProgress;

    /// <summary>
    /// Requires at least one configured country, since the first one is opened at once.
    /// </summary>
    public WTProgress()
    {
        countriesProgress = new List<WTCountryProgress>();

        for (int i = 0; i < SOSingleton<WTConfigProvider>.I.countries.Count; i ++)
        {
            countriesProgress.Add(new WTCountryProgress(SOSingleton<WTConfigProvider>.I.countries[i].cities.Count));
        }

        countriesProgress[0].OpenCountry();
    }

    /// <summary>
    /// Appends Locked progress for countries added to the config since this progress was made;
    /// existing entries are left as they are and no country is opened.
    /// </summary>
    public void AddCountries()
    {
        for (int i = countriesProgress.Count; i < SOSingleton<WTConfigProvider>.I.countries.Count; i ++)
        {
            countriesProgress.Add(new WTCountryProgress(SOSingleton<WTConfigProvider>.I.countries[i].cities.Count));
        }
    }

    /// <summary>
    /// Counts each star flag in every city, so a city with all three stars adds 3.
    /// </summary>
    public int StarCount
    {
        get
        {
            int count = 0;

            countriesProgress.ForEach( p => { 
                p.citiesProgress.ForEach(c =>
                {
                    if (0 != (c & WTCityProgressState.Star1))
                        count++;
                    if (0 != (c & WTCityProgressState.Star2))
                        count++;
                    if (0 != (c & WTCityProgressState.Star3))
                        count++;
                });
            });

            return count;
        }
    }

    public bool GetCountryPassed(int countryNum)
    {
        return countriesProgress[countryNum].Passed;
    }

    public bool GetCountryOpened(int countryNum)
    {
        return countriesProgress[countryNum].IsOpened();
    }

    /// <summary>
    /// A city counts as open only if its country's first city is open too.
    /// </summary>
    public bool GetCityOpened(int countryNum, int cityNum)
    {
        return countriesProgress[countryNum].IsOpened() && countriesProgress[countryNum].citiesProgress[cityNum] != WTCityProgressState.Locked;
    }

    public void OpenCountry(int countryNum)
    {
        countriesProgress[countryNum].OpenCountry();
    }

    /// <summary>
    /// Returns -1 here, and null from GetLastOpenedCountry, when no country is open.
    /// </summary>
    public int GetLastOpenedCountryNum()
    {
        return countriesProgress.FindLastIndex(c => c.IsOpened());
    }

    public WTCountryProgress GetLastOpenedCountry()
    {
        return countriesProgress.FindLast(c => c.IsOpened());
    }

    public WTCountryProgress GetCountryProgress(int countryNum)
    {
        return countriesProgress[countryNum];
    }

    public List<int> PassCity(int countryNum, int cityNum, bool[] stars)
    {
        return countriesProgress[countryNum].PassCity(cityNum, stars);
    }

    /// <summary>
    /// Replaces the countries list with per-country clones, so the result shares no city lists with
    /// this progress.
    /// </summary>
    public WTProgress Clone()
    {
        WTProgress rez = new WTProgress();

        rez = new WTProgress();
        rez.countriesProgress = new List<WTCountryProgress>();

        countriesProgress.ForEach(p => rez.countriesProgress.Add(p.Clone()));

        return rez;
    }
}
