/*
 * Sends named analytics events to FBManager and to Firebase Analytics. Any optional parameters are
 * converted into Firebase Parameter values according to each value's runtime type.
 */
using System;
using System.Collections.Generic;
using Firebase.Analytics;
using UnityEngine;

public static class AnalyticsManager
{
    /// <summary>
    /// Each member's ToString() is the event name sent to both back ends, so renaming a member
    /// changes the logged name.
    /// </summary>
    public enum AnalyticsEvents
    {
        TutorialStageEntered,
        TutorialFinished,
        StartCity,
        FinishTournamentGame,
        FinishCity,
        NewCityOpened,
        UnlockTournament,
        UnlockPractice,
        InviteFriends,
        SendHints,
        StartPractice,
        FinishPractice,
        Purchase
    }

    public static void LogEvent(AnalyticsEvents eventName, Dictionary<string, object> parameters = null)
    {
        Debug.Log("Log Event " + eventName);
        FBManager.LogAnalyticsEvent(eventName.ToString(), parameters);

        if (parameters != null)
        {
            // The array is sized to the dictionary's count and filled in enumeration order.
            Parameter[] additionalParams = new Parameter[parameters.Keys.Count];
            int countIter = 0;
            foreach (KeyValuePair<string, object> item in parameters)
            {
                // The type is chosen from the boxed value: an int 5 becomes long 5, a float
                // becomes a double, and true becomes the string "TRUE".
                if (item.Value is long)
                    additionalParams[countIter] = new Parameter(item.Key, (long) item.Value);
                else if (item.Value is int)
                    additionalParams[countIter] = new Parameter(item.Key, (long) ((int) item.Value));
                else if (item.Value is float || item.Value is double)
                    additionalParams[countIter] = new Parameter(item.Key, Convert.ToDouble(item.Value));
                else if (item.Value is string)
                    additionalParams[countIter] = new Parameter(item.Key, (string) item.Value);
                else if (item.Value is bool)
                    additionalParams[countIter] = new Parameter(item.Key, ((bool)item.Value).ToString().ToUpper());

                // The counter advances once per entry, even when no branch matched.
                countIter++;
            }

            FirebaseAnalytics.LogEvent(eventName.ToString(), additionalParams);
        }
        else
            FirebaseAnalytics.LogEvent(eventName.ToString());            
    }
}
