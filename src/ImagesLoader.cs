/*
 * Turns an avatar URL into a sprite: numeric strings pick a built-in avatar, and other URLs go to
 * the downloader under the Avatars directory.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class ImagesLoader : SSingleton<ImagesLoader>
{
    private const string AVATARS_DIRECTORY = "Avatars";

    public void LoadImage(string url, Action<Sprite> success, Action fail)
    {
        Sprite[] avatars = AvatarSpritesContainer.I.avatars;
        int index;
        // "3" with at least four avatars gives avatars[3]; numbers out of range fall through and
        // are treated as URLs.
        if (int.TryParse(url, out index) && index >= 0 && index < avatars.Length)
        {
            success(avatars[index]);
            return;
        }
        if (string.IsNullOrEmpty(url))
        {
            fail();
            return;
        }

        // The MD5 hex of the URL gives each URL one fixed file name with no slashes or other URL
        // characters in it.
        string filename = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(url))) + ".png";
        // Error text and log messages are dropped; failure only calls fail.
        SSingleton<ImagesDownloader>.I.GetTexture(url, AVATARS_DIRECTORY, filename, success, error => fail(), log => { });
    }
}
