/*
 * Counts a time down by Time.deltaTime each frame and shows it on the label; on reaching
 * finishTime it stops, shows finishTime and calls the finished action once.
 */
using System;
using TMPro;
using UnityEngine;

public class TimerUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;

    private double timeLeft;
    private double finishTime;
    private Action finishedAction;
    private bool running;

    public void SetTimer(double time, double finishTime, Action finished)
    {
        timeLeft = time;
        this.finishTime = finishTime;
        finishedAction = finished;
        running = true;
        ShowTime();
    }

    void Update()
    {
        if (!running)
            return;

        timeLeft -= Time.deltaTime;
        if (timeLeft <= finishTime)
        {
            timeLeft = finishTime;
            running = false;
            ShowTime();
            finishedAction();
            return;
        }
        ShowTime();
    }

    void ShowTime()
    {
        // Rounded up, so 1.2 seconds left shows 00:00:02; below zero shows 00:00:00, and 90000
        // seconds shows 25:00:00 because hours come from TotalHours.
        var span = TimeSpan.FromSeconds(Math.Ceiling(Math.Max(0, timeLeft)));
        text.text = string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
    }
}
