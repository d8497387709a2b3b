using UnityEngine;

public class SoundController : SSingleton<SoundController>
{
    const string soundsKey = "SoundsOn";
    const string musicKey = "MusicOn";

    public static bool CanPlaySounds { get; private set; } = true;
    public static bool CanPlayMusic { get; private set; } = true;

    public void LoadValues()
    {
        CanPlaySounds = PlayerPrefs.GetInt(soundsKey, 1) == 1;
        CanPlayMusic = PlayerPrefs.GetInt(musicKey, 1) == 1;
    }

    public static void PlaySound(AudioClipName clip)
    {
    }

    public static void SwitchSounds(bool on)
    {
        CanPlaySounds = on;
        PlayerPrefs.SetInt(soundsKey, on ? 1 : 0);
    }

    public static void SwitchMusic(bool on)
    {
        CanPlayMusic = on;
        PlayerPrefs.SetInt(musicKey, on ? 1 : 0);
    }
}
