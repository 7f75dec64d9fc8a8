/*
 * Plays sounds loaded from Resources by path, making one AudioSource per path on first use and
 * reusing it after. The sound and vibration switches live in PlayerPrefs and read as on until set.
 * Music goes through the same sources and the same switch as effects, so switching effects off
 * also silences music.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioPlayer : UnitySingleton<AudioPlayer>
{
    private static string EFFECT_ON_KEY = "effect_on";
    private static string VIBRATE_ON_KEY = "vibrate_on";

    // 每个声音一个 AudioSource，key 即 Resources 下的路径
    private Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();

    public void PlayEffectByKey(string key, bool loop = false)
    {
        // With effects off nothing plays and no source is created.
        if (!IsEffectOn())
        {
            return;
        }
        if (!sources.ContainsKey(key))
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.clip = Resources.Load<AudioClip>(key);
            sources[key] = source;
        }
        // Looping is set on every call, so one path can be played looped one time and once the
        // next.
        sources[key].loop = loop;
        sources[key].Play();
    }

    public void StopEffectByKey(string key)
    {
        if (sources.ContainsKey(key))
        {
            sources[key].Stop();
        }
    }

    public void PlayMusicByKey(string key, bool loop)
    {
        PlayEffectByKey(key, loop);
    }

    public void StopMusic(string key)
    {
        StopEffectByKey(key);
    }

    public void ClearAll()
    {
        foreach (AudioSource source in sources.Values)
        {
            source.Stop();
        }
    }

    public void SetEffectOn(bool on)
    {
        PlayerPrefs.SetInt(EFFECT_ON_KEY, on ? 1 : 0);
        // Switching off also stops every source already playing, looped ones included.
        if (!on)
        {
            ClearAll();
        }
    }

    public bool IsEffectOn()
    {
        return PlayerPrefs.GetInt(EFFECT_ON_KEY, 1) == 1;
    }

    public void SetVibrateOn(bool on)
    {
        PlayerPrefs.SetInt(VIBRATE_ON_KEY, on ? 1 : 0);
    }

    public bool IsVibrateOn()
    {
        return PlayerPrefs.GetInt(VIBRATE_ON_KEY, 1) == 1;
    }

    public void Vibrate(string kind)
    {
        if (IsVibrateOn())
        {
            Handheld.Vibrate();
        }
    }

    public void VibrateShort()
    {
        Vibrate("Short");
    }

    public void VibrateLong()
    {
        Vibrate("Long");
    }
}
