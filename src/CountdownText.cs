/*
 * Shows a per-second countdown in a TextMeshPro label, then an optional final word, then invokes a
 * callback. Both StartCountdown overloads store the callback in one shared field, so starting a
 * second countdown replaces the first one's callback. With timeSeconds 3 the label shows 3, 2, 1,
 * then the word. Each step lasts one second, either as a plain wait or as a grow-and-fade.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class CountdownText : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI text;

    System.Action countdownFinishedAction;

    public void SetText(string text)
    {
        this.text.text = text;
    }

    /// <summary>
    /// Resets scale and alpha left over from an earlier scaling run and uses a plain number format.
    /// It returns the coroutine so callers can yield on it.
    /// </summary>
    public Coroutine StartCountdown(int timeSeconds, string lastWord, System.Action finished, bool useScaling)
    {
        transform.localScale = Vector3.one;
        text.color = new Color(text.color.r, text.color.g, text.color.b, 1);
        countdownFinishedAction = finished;
        return StartCoroutine(CountdownCoroutine(timeSeconds, "{0}", lastWord, useScaling));
    }

    /// <summary>
    /// Unlike the other overload, this one does not reset scale or alpha, and it returns nothing.
    /// </summary>
    public void StartCountdown(int timeSeconds, string formattedText, string countdownEndedWord, bool usScaling, System.Action finished)
    {
        countdownFinishedAction = finished;
        StartCoroutine(CountdownCoroutine(timeSeconds, formattedText, countdownEndedWord, usScaling));
    }

    IEnumerator CountdownCoroutine(int timeSeconds, string formattedText, string countdownEndedWord, bool useScaling)
    {
        while (timeSeconds > 0)
        {
            text.text = string.Format(formattedText, (timeSeconds));
            timeSeconds--;
            if (useScaling)
                yield return ScalingCoroutine();
            else
                yield return new WaitForSeconds(1);
        }
        // The callback fires even when no final word is given; that step is then skipped.
        if (!string.IsNullOrEmpty(countdownEndedWord))
        {
            text.text = countdownEndedWord;
            if (useScaling)
                yield return ScalingCoroutine();
            else
                yield return new WaitForSeconds(1);
        }
        if (countdownFinishedAction != null)
            countdownFinishedAction();
    }

    /// <summary>
    /// Over about one second, scales the label from 1 to 3 and fades alpha from 1 to 0.3. Lerp
    /// clamps its factor, so the last frame lands exactly on those values.
    /// </summary>
    IEnumerator ScalingCoroutine()
    {
        float curTime = 0;
        float startScale = 1;
        float finishScale = 3;
        float startA = 1;
        float finishA = 0.3f;
        while (curTime < 1)
        {
            curTime += Time.deltaTime;
            float curScale = Mathf.Lerp(startScale, finishScale, curTime);
            transform.localScale = new Vector3(curScale, curScale, curScale);
            float curA = Mathf.Lerp(startA, finishA, curTime);
            text.color = new Color(text.color.r, text.color.g, text.color.b, curA);
            yield return null;
        }
    }
}
