/*
 * Serializable snapshot of a player's profile and progress: counts, flags, unlock times as strings
 * and the tutorial state by name.
 */
using System;

[Serializable]
public class LogModel
{
    public string facebookID;
    public string playerName;
    public string avatarURL;
    public int gamesCount;
    public int gamesWonCount;
    public int tournamentsWonCount;
    public string tournamentUnlockTime;
    public string practiceUnlockTime;
    public bool subscriptionMagicOn;
    public bool autoFlyToSuitEnabled;
    /// <summary>
    /// The badge number is stored under the name __badge, so readers of this data must use that
    /// key.
    /// </summary>
    public int __badge;
    public string tutorialState;
    public bool questsWindowWasOpened;

    public LogModel(string facebookID, string playerName, string avatarURL, int gamesCount, int gamesWonCount, int tournamentsWonCount,
        DateTime tournamentUnlockTime, DateTime practiceUnlockTime, bool subscriptionMagicOn, bool autoFlyToSuitEnabled, int badge,
        Tutorial.State tutorialState, bool questsWindowWasOpened)
    {
        this.facebookID = facebookID;
        this.playerName = playerName;
        this.avatarURL = avatarURL;
        this.gamesCount = gamesCount;
        this.gamesWonCount = gamesWonCount;
        this.tournamentsWonCount = tournamentsWonCount;
        // The "o" format is the ISO 8601 round-trip form, which keeps the full precision and the
        // UTC or local kind, so parsing it back gives the same time.
        this.tournamentUnlockTime = tournamentUnlockTime.ToString("o");
        this.practiceUnlockTime = practiceUnlockTime.ToString("o");
        this.subscriptionMagicOn = subscriptionMagicOn;
        this.autoFlyToSuitEnabled = autoFlyToSuitEnabled;
        this.__badge = badge;
        // The tutorial state is stored by its enum name, not its number, so reordering the enum
        // doesn't change saved values.
        this.tutorialState = tutorialState.ToString();
        this.questsWindowWasOpened = questsWindowWasOpened;
    }
}
