/*
 * Notice popup whose only action plays a click and closes it.
 */
using UnityEngine;

public class HintsOverloadPopup : Popup
{
    public void OkButton()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        ClosePopup();
    }
}
