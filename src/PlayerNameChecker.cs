/*
 * Checks a requested player name and reports the trimmed name with a CheckResult to the callback.
 * Names that are empty or too long are Wrong at once. Other names are looked up in the MLab users
 * collection to see whether another account already holds them.
 */
using System;

public static class PlayerNameChecker
{
    public enum CheckResult
    {
        CanUse,
        Wrong,
        Exists
    }

    public static void CheckName(string name, Action<string, CheckResult> callback)
    {
        name = name == null ? string.Empty : name.Trim();
        // An all-space name trims to length 0 and is rejected without any request.
        if (name.Length == 0 || name.Length > PlayerProfile.MaxNameLength)
        {
            callback(name, CheckResult.Wrong);
            return;
        }

        // The query matches playerName exactly and asks only for each document's _id.
        string query = "q=" + Uri.EscapeDataString("{\"playerName\":" + SKJson.ToJson(name) + "}") + "&f=" + Uri.EscapeDataString("{\"_id\":1}");
        SSingleton<MLabCalls>.I.GetDocuments(MLabCalls.Collection.SKUsers, 0, 2, query, str =>
        {
            var owners = MLabContainer<MLabProfile>.FromString(str).c;
            // A document whose _id is this player's PlayFabId is their own, so keeping one's
            // current name gives CanUse; a failed request reports Wrong.
            bool exists = owners.Exists(a => a._id != SingleScript<NetworkManager>.I.PlayFabId);
            callback(name, exists ? CheckResult.Exists : CheckResult.CanUse);
        }, error => callback(name, CheckResult.Wrong));
    }
}
