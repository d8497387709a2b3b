/*
 * Animates a progress bar during startup. A 20-second fill starts on the first activation. Once
 * PlayerProfile reports the profile, it is replaced by a 1-second fill from the current width,
 * after which the start screen opens.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : ScreenUI
{
	[SerializeField]
    RectTransform progressbar;

    bool loaded = false;

    float normalTime = 20f;
    float fastTime = 1f;

    protected override void InitScreen()
    {
        base.InitScreen();
        ActivateScreen();
        SSingleton<SoundController>.I.LoadValues();
    }

    public override void ActivateScreen(object param = null)
    {
        base.ActivateScreen(param);
        // Only an activation without a parameter subscribes and starts the slow fill.
        if (param == null)
        {
            PlayerProfile.playerProfileGot += GoFast;
            StartCoroutine(ProgressCoroutine(normalTime));
        }
    }

    public void GoFast()
    {
        // Unsubscribing at once keeps a repeated event from restarting the fast fill.
        PlayerProfile.playerProfileGot -= GoFast;
        StopAllCoroutines();
        loaded = true;
        StartCoroutine(ProgressCoroutine(fastTime));
    }

    IEnumerator ProgressCoroutine(float time)
    {
        float curTime = 0;
        // The fast run continues from the current width: at 0.3 it covers the remaining 0.7 in 1
        // second.
        float startWidth = time == fastTime ? progressbar.anchorMax.x : 0;
        float dist = 1 - startWidth;
        while (curTime < time)
        {
            curTime += Time.deltaTime;
            float width = startWidth + (dist * curTime / time);
            progressbar.anchorMax = new Vector2(Mathf.Clamp01(width), progressbar.anchorMax.y);
            yield return null;
        }
        // The slow run alone never changes screen, because loaded becomes true only in GoFast.
        if (loaded)
            ScreenUI.ChangeScreen(ScreenType.Start);
    }
}
