/*
 * Holds the avatar sprites: DataManager uses index 0 as the default, and ImagesLoader turns
 * numeric URLs into indexes.
 */
using UnityEngine;

public class AvatarSpritesContainer : SingleScript<AvatarSpritesContainer>
{
    public Sprite[] avatars;
}
