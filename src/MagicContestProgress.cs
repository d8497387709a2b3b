/*
 * Shows the player's weekly-contest score as a row of milestone bars built from
 * WeeklyContest.milestones. Init fills every passed bar, partly fills the current one, points the
 * arrow at it and remembers its index. SetProgressWithAnimation then animates from that fill
 * toward a new score, gifting each reward it crosses. It moves on to the next milestone in a fresh
 * coroutine that gets the time left over.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class MagicContestProgress : MonoBehaviour
{
    #region Inspector fields

    [SerializeField] private GameObject reward;

    [SerializeField] private TextMeshProUGUI curReward;

    [SerializeField] private Transform arrow;

    /// <summary>
    /// Must have at least as many entries as WeeklyContest.milestones, since both are read with the
    /// same index.
    /// </summary>
    [SerializeField] private ContestMilestone[] milestones;
    #endregion

    /// <summary>
    /// Current milestone index, or -1 once every milestone is reached; at -1 animation does
    /// nothing.
    /// </summary>
    private int curMilestoneIndex;

    /// <summary>
    /// Returns the points needed for the current milestone, or -1 when all are reached.
    /// </summary>
    public int Init(int score)
    {
        for (int i = 0; i < milestones.Length; i++)
        {
            milestones[i].SetProgressWidth(0);
            milestones[i].SetRewardEnabled(false);
        }
        for (int i = 0; i < WeeklyContest.milestones.Length; i++)
        {
            milestones[i].SetRewardEnabled(true);
            if (score < WeeklyContest.milestones[i].pointsToReach)
            {
                var curMilestone = WeeklyContest.milestones[i];
                var prevPoints = i == 0 ? 0 : WeeklyContest.milestones[i - 1].pointsToReach;
                // With milestones at 100 and 250 and a score of 160, the first bar is full and the
                // second gets (160-100)/(250-100) = 0.4. Init then returns 250.
                float progress = (float)(score - prevPoints) / (curMilestone.pointsToReach - prevPoints);
                milestones[i].SetProgressWidth(progress);
                curReward.text = WeeklyContest.milestones[i].magicReward.ToString();
                arrow.position = new Vector3(milestones[i].rewardObject.transform.position.x, arrow.position.y, arrow.position.z);
                curMilestoneIndex = i;
                return WeeklyContest.milestones[i].pointsToReach;
            }
            else
            {
                milestones[i].SetProgressWidth(1);
            }
        }
        // Every milestone has been passed, so the reward label and arrow are hidden.
        curMilestoneIndex = -1;
        reward.SetActive(false);
        arrow.gameObject.SetActive(false);
        return -1;
    }

    public void RebindAnimators()
    {
        foreach (var milestone in milestones)
            milestone.progressAnim.Rebind();
    }

    /// <summary>
    /// Returns null when nothing is left to reach. The coroutine it returns covers only the current
    /// milestone, not the chained ones.
    /// </summary>
    public Coroutine SetProgressWithAnimation(int score)
    {
        if (curMilestoneIndex == -1)
            return null;
        
        return StartCoroutine(ProgressCoroutine(score));
    }

    IEnumerator ProgressCoroutine(int score, float animationTime = 1)
    {
        float curTime = 0;
        int prevPoints = curMilestoneIndex == 0 ? 0 : WeeklyContest.milestones[curMilestoneIndex - 1].pointsToReach;
        float start = milestones[curMilestoneIndex].progress.anchorMax.x;
        // Change in fill needed to show the score within the current milestone. It can exceed the
        // remaining room, and the loop below catches that overshoot.
        float diff = (float) (score - prevPoints) / (WeeklyContest.milestones[curMilestoneIndex].pointsToReach - prevPoints) - start;
        milestones[curMilestoneIndex].RunAnim();
        while (curTime < animationTime)
        {
            curTime += Time.deltaTime;
            float target = start + diff * Mathf.Clamp01(curTime / animationTime);
            if (target >= 1)
            {
                milestones[curMilestoneIndex].SetProgressWidth(1f);
                // Each crossed milestone sends its magic reward as a self-gift, once per crossing.
                MessagesManager.SendSelfGift(MessagesManager.ContentType.Magic, WeeklyContest.milestones[curMilestoneIndex].magicReward, false);
                if (curMilestoneIndex == WeeklyContest.milestones.Length - 1)
                {
                    curMilestoneIndex = -1;
                    reward.SetActive(false);
                    arrow.gameObject.SetActive(false);
                    break;
                }
                curMilestoneIndex++;
                arrow.position = new Vector3(milestones[curMilestoneIndex].rewardObject.transform.position.x, arrow.position.y, arrow.position.z);
                milestones[curMilestoneIndex].SetRewardEnabled(true);
                curReward.text = WeeklyContest.milestones[curMilestoneIndex].magicReward.ToString();
                // The next milestone is animated in a new coroutine with the leftover time. The
                // same score can therefore carry across several milestones in one call.
                StartCoroutine(ProgressCoroutine(score, animationTime - curTime));
                break;
            }
            else
                milestones[curMilestoneIndex].SetProgressWidth(target);
            yield return null;
        }
    }
}
