/*
 * Shows a win or lose message with a countdown that calls timeIsUp when it ends; Hide stops the
 * countdown before it hides the view.
 */
using System;
using TMPro;
using UnityEngine;

public class GameEndingMessageView : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI message;
    [SerializeField] CountdownText timer;

    public void Show(bool win, float seconds, Action timeIsUp)
    {
        gameObject.SetActive(true);
        ChangeText(win);
        // Seconds are cut to whole numbers, so 2.9 counts down from 2.
        timer.StartCountdown((int)seconds, "{0}", "", false, timeIsUp);
    }

    public void ChangeText(bool win)
    {
        message.text = Localization.Value(win ? "game_ending.winning" : "game_ending.losing", true);
    }

    public void StopTimer()
    {
        // Stops every coroutine on the timer component, the countdown included.
        timer.StopAllCoroutines();
    }

    public void Hide()
    {
        StopTimer();
        gameObject.SetActive(false);
    }
}
