/*
 * Shows the player's current badge with the number of tournaments won. Unless the badge is Legend,
 * it also shows the next badge with its minimum and a progress bar set from
 * PlayerProfile.BadgeProgress. Everything is recomputed on each activation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LevelsScreenUI : ScreenUI
{
	[SerializeField]
    Image currentBadge, nextBadge;

    [SerializeField]
    TMPro.TextMeshProUGUI currentBadgeName, nextBadgeName;

    [SerializeField]
    RectTransform badgeProgress;

    [SerializeField]
    RectTransform header;

    [SerializeField]
    Vector2 iPhoneXHeaderPos;

    protected override void InitScreen()
    {
        base.InitScreen();
        DeactivateScreen();
    }

    protected override void SetIPhoneXLayout()
    {
        header.anchoredPosition = iPhoneXHeaderPos;
    }

    public override void ActivateScreen(object param = null)
    {
        base.ActivateScreen(param);

        var myBadgeType = PlayerProfile.Badge;
        currentBadge.sprite = SOSingleton<BadgeSpritesProvider>.I.badgeSprites[myBadgeType];
        if (myBadgeType == BadgeType.None)
        {
            // With no badge, only the number of tournaments won is shown, in brackets.
            currentBadgeName.text = "(" + PlayerProfile.TournamentsWon + ")";
        }
        else
        {
            currentBadgeName.text = Localization.Value("levels_screen." + myBadgeType.ToString().ToLower()) + " (" + PlayerProfile.TournamentsWon + ")";
        }
        if (myBadgeType != BadgeType.Legend)
        {
            // The next badge is the following enum integer; its label shows the localized name and
            // the minimum from BadgeProvider, indexed by that integer.
            var nextBadgeType = myBadgeType+1;
            nextBadge.sprite = SOSingleton<BadgeSpritesProvider>.I.badgeSprites[nextBadgeType];
            nextBadgeName.text = Localization.Value("levels_screen." + nextBadgeType.ToString().ToLower()) + " (" + BadgeProvider.badges[(int)nextBadgeType].min + ")";
            // Progress sets the bar's right anchor, so it works as a fraction from 0 to 1: 0.4
            // fills 40% of the bar.
            badgeProgress.anchorMax = new Vector2(PlayerProfile.BadgeProgress, badgeProgress.anchorMax.y);
        }
        else
        {
            // At Legend the next-badge sprite and name are hidden, and the bar is drawn full.
            nextBadge.gameObject.SetActive(false);
            nextBadgeName.gameObject.SetActive(false);
            badgeProgress.anchorMax = new Vector2(1, badgeProgress.anchorMax.y);
        }
    }

    public override void DeactivateScreen()
    {
        base.DeactivateScreen();
    }

    public void Btn_Back()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        ScreenUI.ChangeScreen(ScreenType.Start);
    }

    protected override void EscapeButtonPressed()
    {
        Btn_Back();
    }
}
