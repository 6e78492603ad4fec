// Stand-in for UnityEngine's AudioSource and AudioClip (the engine and its sound output are not rebuilt
// here): clips hold their samples, and a source prints each clip it plays so the host and tests can hear it.
using System;

namespace UnityEngine;

public enum AudioRolloffMode { Linear }

public class AudioSource : Behaviour
{
    public bool playOnAwake = true;
    public float spatialBlend, minDistance = 1f, maxDistance = 500f;
    public AudioRolloffMode rolloffMode;
    /// <summary>The clip that played last (not copied by Instantiate).</summary>
    [NonSerialized] public AudioClip lastPlayed;

    public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
    public void PlayOneShot(AudioClip clip, float volumeScale)
    {
        if (clip == null) return;
        lastPlayed = clip;
        Console.WriteLine("[Audio] " + name + ": " + clip.name);
    }
}

public sealed class AudioClip : Object
{
    float[] data;
    public int samples { get; private set; }
    public int channels { get; private set; }
    public int frequency { get; private set; }

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

    /// <summary>Copies samples in from the given sample frame on, as far as the clip reaches.</summary>
    public bool SetData(float[] data, int offsetSamples)
    {
        int at = offsetSamples * channels;
        Array.Copy(data, 0, this.data, at, Math.Max(0, Math.Min(data.Length, this.data.Length - at)));
        return true;
    }
}
