/*
 * Popup offering an invite: when the invite flow reports completion, it grants ten hints, stores
 * the current time as a culture-formatted string and closes.
 */
using System;
using UnityEngine;

public class HintsEndedPopup : Popup
{
    public void InviteButton()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        SSingleton<FBManager>.I.InviteFriends(() =>
        {
            PlayerProfile.ChangeHints(10);
            SaveManager.SetInviteRewardReceivedDate(DateTime.Now.ToString());

            ClosePopup();
        });
    }
}
