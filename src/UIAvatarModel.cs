/*
 * Plain data that UIAvatar.SetPlayer reads to fill a player card.
 */
using UnityEngine;

public class UIAvatarModel
{
    public Sprite avatarSprite;
    public string name;
    public BadgeType badge;
    public int score;
        
    public UIAvatarModel()
    {

    }
}
