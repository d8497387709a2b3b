/*
 * Keeps the sound and music switches in PlayerPrefs as 1 for on and 0 for off; the getters read a
 * key never set as on, since GetInt then falls back to 1.
 */
using UnityEngine;

public class SoundController : SSingleton<SoundController>
{
    const string soundsKey = "SoundsOn";
    const string musicKey = "MusicOn";

    public static bool CanPlaySounds { get { return PlayerPrefs.GetInt(soundsKey, 1) == 1; } }
    public static bool CanPlayMusic { get { return PlayerPrefs.GetInt(musicKey, 1) == 1; } }

    public void LoadValues()
    {
    }

    public static void PlaySound(AudioClipName clip)
    {
    }

    public static void SwitchSounds(bool on)
    {
        PlayerPrefs.SetInt(soundsKey, on ? 1 : 0);
    }

    public static void SwitchMusic(bool on)
    {
        PlayerPrefs.SetInt(musicKey, on ? 1 : 0);
    }
}
