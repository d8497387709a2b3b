/*
 * Runs a PlayFab CloudScript function whose name is the enum member's name. The success callback
 * gets the function result. The fail callback runs on either a request error or a script error.
 */
using System;
using PlayFab;
using PlayFab.ClientModels;

public static class PlayfabCallsProvider
{
    /// <summary>
    /// Member names are sent as the function names, so renaming a member changes which server
    /// function is called.
    /// </summary>
    public enum CloudScriptFunction
    {
        addPlayerTag,
        removePlayerTag,
        getLastPlayedDecksIds,
        setLastPlayedDecksIds,
        getLastPlayedPlayersIds,
        setLastPlayedPlayersIds,
        getCurrentUserRating,
        setCurrentUserRating,
        getCanStartPvP,
        getLeaderboards,
        addScore,
        checkDailyReward
    }

    public static void ExecuteCloudScript(CloudScriptFunction function, object param, Action<object> success, Action fail)
    {
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = function.ToString(),
            FunctionParameter = param
        };

        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            // A script error comes back inside a successful result, so this check is what sends it
            // to fail.
            if (result.Error != null)
            {
                fail.Call();
                return;
            }
            success.Call(result.FunctionResult);
        }, error =>
        {
            fail.Call();
        });
    }
}
