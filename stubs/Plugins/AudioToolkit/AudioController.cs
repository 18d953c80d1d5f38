// Stand-in for Audio Toolkit's AudioController (outside plug-in): plays no sound, so volumes have
// no effect. It keeps which audio IDs were started and not stopped, and IsPlaying answers from that.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
    static readonly HashSet<string> playing = new HashSet<string>();
    static string music;

    // Audio IDs are set up on a loaded AudioController object; with none loaded no ID is valid.
    public static bool IsValidAudioID(string audioID)
    {
        return !string.IsNullOrEmpty(audioID) && Object.FindObjectOfType(typeof(AudioController)) != null;
    }

    public static void Play(string audioID) { Play(audioID, 1f, 0f, 0f); }

    public static void Play(string audioID, float volume, float delay, float startTime)
    {
        if (!string.IsNullOrEmpty(audioID))
            playing.Add(audioID);
    }

    public static void PlayMusic(string audioID, float volume) { PlayMusic(audioID, volume, 0f, 0f); }

    public static void PlayMusic(string audioID, float volume, float delay) { PlayMusic(audioID, volume, delay, 0f); }

    // One music track at a time: a new one replaces the last.
    public static void PlayMusic(string audioID, float volume, float delay, float startTime)
    {
        StopMusic();
        if (string.IsNullOrEmpty(audioID))
            return;
        music = audioID;
        playing.Add(audioID);
    }

    public static void StopMusic()
    {
        if (music != null)
            playing.Remove(music);
        music = null;
    }

    public static void Stop(string audioID, float fadeOutLength)
    {
        playing.Remove(audioID);
        if (audioID == music)
            music = null;
    }

    public static void StopAll() { StopAll(0f); }

    public static void StopAll(float fadeOutLength)
    {
        playing.Clear();
        music = null;
    }

    public static bool IsPlaying(string audioID) { return audioID != null && playing.Contains(audioID); }

    public static void SetCategoryVolume(string name, float volume) { }

    public static void SetGlobalVolume(float volume) { }
}
