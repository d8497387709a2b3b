/*
 * Caches the last played deck ids, the last played player ids and the current rating in static
 * fields for the session. Each getter answers from its field when it is filled, otherwise it runs
 * the matching cloud script, fills the field and then invokes the callback. Setters overwrite the
 * field at once and send the value without waiting for a reply. Reset empties all three so the
 * next reads go to the server.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using PlayFab.ServerModels;
using UnityEngine;

/// <summary>
/// Хранит мусор, который храниться в playfab в рамках сессии на клиенте!
/// Сбрасывается после перезапуска приложения!
/// </summary>
public static class CloudScriptSessionUserInfo
{
    private static List<string> LastPlayedDeckIds;
    private static List<string> LastPlayedPlayersIds;
    private static int CurrentUserRating = -1;

    /// <summary>
    /// Null lists and a rating of -1 are the "not loaded" markers that the getters check.
    /// </summary>
    public static void Reset()
    {
        LastPlayedDeckIds = null;
        LastPlayedPlayersIds = null;
        CurrentUserRating = -1;
    }

    public static void GetLastPlayedDeckIds(Action<List<string>> callback, Action fail)
    {
        if (LastPlayedDeckIds != null)
        {
            callback.Call(LastPlayedDeckIds);
            return;
        }

        // If this success delegate never runs, the field stays null and the next call queries the
        // server again.
        PlayfabCallsProvider.ExecuteCloudScript(PlayfabCallsProvider.CloudScriptFunction.getLastPlayedDecksIds, null, delegate (object o)
        {
            // The field is set to an empty list before parsing, so a reply that is not a string
            // still caches an empty list and no later call asks again.
            LastPlayedDeckIds = new List<string>();

            if (o is string)
            {
                MLabContainer<string> rez = MLabContainer<string>.FromString(o as string);
                LastPlayedDeckIds = rez.c;
            }

            callback.Call(LastPlayedDeckIds);
        }, fail);
    }

    public static void SetLastPlayedDeckIds(List<string> decksIds)
    {
        // The caller's list itself is cached, so later changes to it show up in later reads.
        LastPlayedDeckIds = decksIds;

        // No callbacks are passed, so the cache keeps the new ids whatever the server answers.
        PlayfabCallsProvider.ExecuteCloudScript(PlayfabCallsProvider.CloudScriptFunction.setLastPlayedDecksIds, LastPlayedDeckIds, null, null);
    }

    public static void GetLastPlayedPlayersIds(Action<List<string>> callback, Action fail)
    {
        if (LastPlayedPlayersIds != null)
        {
            callback.Call(LastPlayedPlayersIds);

            return;
        }

        PlayfabCallsProvider.ExecuteCloudScript(PlayfabCallsProvider.CloudScriptFunction.getLastPlayedPlayersIds, null, delegate (object o)
        {
            LastPlayedPlayersIds = new List<string>();

            if (o is string)
            {
                MLabContainer<string> rez = MLabContainer<string>.FromString(o as string);

                LastPlayedPlayersIds = rez.c;
            }

            callback.Call(LastPlayedPlayersIds);
        }, fail);
    }

    public static void SetLastPlayedPlayersIds(List<string> playersIds)
    {
        LastPlayedPlayersIds = playersIds;

        PlayfabCallsProvider.ExecuteCloudScript(PlayfabCallsProvider.CloudScriptFunction.setLastPlayedPlayersIds, LastPlayedPlayersIds, null, null);
    }

    public static void GetCurrentUserRating(Action<int> callback, Action fail)
    {
        // A stored rating of exactly -1 counts as not loaded and is fetched again.
        if (CurrentUserRating != -1)
        {
            callback.Call(CurrentUserRating);

            return;
        }

        PlayfabCallsProvider.ExecuteCloudScript(PlayfabCallsProvider.CloudScriptFunction.getCurrentUserRating, null, delegate (object rating)
        {
            // A null reply converts to 0, which is then cached as a real rating.
            CurrentUserRating = Convert.ToInt32(rating);

            callback.Call(CurrentUserRating);
        }, fail);
    }

    public static void SetCurrentUserRating(int rating)
    {
        CurrentUserRating = rating;

        PlayfabCallsProvider.ExecuteCloudScript(PlayfabCallsProvider.CloudScriptFunction.setCurrentUserRating, rating, null, null);
    }
}
