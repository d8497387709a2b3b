/*
 * Drives one milestone bar: the fill width as a 0–1 anchor fraction, whether its reward icon
 * shows, and a glow animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContestMilestone : MonoBehaviour
{
    #region Inspector fields

    public RectTransform progress;

    public GameObject rewardObject;

    public Animator progressAnim;
    #endregion

    public void SetProgressWidth(float width)
    {
        progress.anchorMax = new Vector2(width, progress.anchorMax.y);
    }

    public void SetRewardEnabled(bool enable)
    {
        rewardObject.SetActive(enable);
    }

    public void RunAnim()
    {
        progressAnim.Play("fx_lightGlow");
    }
}
