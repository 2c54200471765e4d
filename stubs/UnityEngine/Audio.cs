// Part of the engine stand-in (a plain replacement of the engine for the project's scripts).
// Sound sources keep what they were asked to play; nothing is heard.
namespace UnityEngine;

public sealed partial class AudioClip : Object { }

public sealed partial class AudioSource : Behaviour
{
    public AudioClip clip;
    public float volume = 1, pitch = 1;
    public bool loop;
    public bool isPlaying { get; private set; }
    /// <summary>Host side: the clip of the last PlayOneShot.</summary>
    public AudioClip LastOneShot { get; private set; }
    public void Play() => isPlaying = clip;
    public void PlayOneShot(AudioClip clip) => LastOneShot = clip;
}
