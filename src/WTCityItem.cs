/*
 * Fills one city entry from its config and progress flags, then lets callers turn single stars on
 * or off or get a star's transform by index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class WTCityItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI cityName;
    [SerializeField] private GameObject lockObject;
    [SerializeField] private List<GameObject> stars;

    public void InitCity(WTCityConfig config, WTCityProgressState state)
    {
        cityName.text = Localization.Value(config.cityName);
        // Locked is 0, so the lock shows only when no flag at all is set; Opened alone already
        // hides it.
        lockObject.SetActive(state == WTCityProgressState.Locked);
        stars[0].SetActive((state & WTCityProgressState.Star1) != 0);
        stars[1].SetActive((state & WTCityProgressState.Star2) != 0);
        stars[2].SetActive((state & WTCityProgressState.Star3) != 0);
    }

    public void ActivateStar(int num)
    {
        stars[num].SetActive(true);
    }

    public void DeactivateStar(int num)
    {
        stars[num].SetActive(false);
    }

    public Transform GetStar(int num)
    {
        return stars[num].transform;
    }
}
