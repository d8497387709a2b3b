/*
 * Shows contest progress: the player's score with the next milestone, and the time until the
 * leaderboard resets. It also places the score icon just after the score text. The popup parameter
 * is a callback that runs after the popup closes.
 */
using TMPro;
using UnityEngine;

public class MagicContestPopup : Popup
{
    [SerializeField] MagicContestProgress contest;
    [SerializeField] TextMeshProUGUI playerScore;
    [SerializeField] Transform scoreIcon;
    [SerializeField] TextMeshProUGUI timeText;

    private const string TimeLeftFormat = "{0}d {1}h {2}m";

    float scoreIconStartPos;
    System.Action closeCallback;

    protected override void InitPopup()
    {
        base.InitPopup();

        scoreIconStartPos = scoreIcon.localPosition.x;
    }

    public override void ShowPopup(object param)
    {
        base.ShowPopup(param);

        int nextMilestonePoints = contest.Init(PlayerProfile.Score);
        // contest.Init returns -1 when no milestone is left, so only the score is shown; otherwise
        // it reads like "120/200".
        playerScore.text = PlayerProfile.Score + (nextMilestonePoints == -1 ? string.Empty : "/" + nextMilestonePoints);

        var timeLeft = LeaderboardsManager.CachedLeaderboards.NextReset_UTC.Subtract(System.DateTime.UtcNow);
        timeText.text = string.Format(TimeLeftFormat, timeLeft.Days, timeLeft.Hours, timeLeft.Minutes);

        // Waits a short moment so renderedWidth reflects the new score text.
        DeferredRun.Run(0.03f, () =>
        {
            scoreIcon.localPosition = new Vector3(scoreIconStartPos + playerScore.renderedWidth, scoreIcon.localPosition.y, scoreIcon.localPosition.z);
        });

        closeCallback = (System.Action)param;
    }

    public override void ClosePopup()
    {
        base.ClosePopup();

        if (closeCallback != null) closeCallback();
    }
}
