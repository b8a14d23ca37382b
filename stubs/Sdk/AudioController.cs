// Stand-in for the audio plug-in's AudioController (the audio device): a plain stand-in written
// from its callers in src/. Nothing sounds; what would sound is kept by name, unless muted. The
// numbers the callers pass tune how a sound plays and change nothing here.
using System.Collections.Generic;

public static class AudioController
{
    /// <summary>
    /// The names of the sounds played while not muted, in order.
    /// </summary>
    public static readonly List<string> Played = new List<string>();

    public static bool Muted;

    public static void Play(string _audioID)
    {
        if (!Muted)
            Played.Add(_audioID);
    }

    public static void Play(string _audioID, float _tuning)
    {
        Play(_audioID);
    }

    public static void Play(string _audioID, float _tuning, float _tuning2)
    {
        Play(_audioID);
    }

    public static void Play(string _audioID, float _tuning, float _tuning2, float _tuning3)
    {
        Play(_audioID);
    }

    public static void MuteSound(bool _mute)
    {
        Muted = _mute;
    }
}
