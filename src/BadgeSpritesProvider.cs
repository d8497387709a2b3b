/*
 * Maps each BadgeType to a Sprite inside a singleton asset that can be created from the editor's
 * asset menu.
 */
using UnityEngine;
using System;


[CreateAssetMenu(fileName = "BadgeSpritesProvider", menuName = "Custom/BadgeSpritesProvider", order = 0)]
public class BadgeSpritesProvider : SOSingleton<BadgeSpritesProvider>
{
    public BadgeSpritesDictionary badgeSprites;
    [Serializable]
    public class BadgeSpritesDictionary : SerializableDictionary<BadgeType, Sprite> { }
}
