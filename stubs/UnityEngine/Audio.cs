// Stand-in for UnityEngine's audio: no sound is made, a played clip is written to the log (the engine cannot be had here).
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        // A silent clip of the given length.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The channels and stream arguments are ignored, and the clip holds no samples.
            return new AudioClip
            {
                name = name,
                samples = Math.Max(0, lengthSamples),
                frequency = Math.Max(1, frequency)
            };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private float playedAt = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

        public bool isPlaying
        {
            get
            {
                if (playedAt < 0f || clip == null || !isActiveAndEnabled) return false;
                if (loop) return true;
                // Playing is judged from the time since Play, unlike Unity, which reports real
                // playback: a 2 s clip at pitch 2 counts as playing for 1 s, and no sound is made.
                return Time.time - playedAt < clip.length / Math.Max(0.01f, Math.Abs(pitch));
            }
        }

        public void Play()
        {
            if (clip == null) return;
            playedAt = Time.time;
            Debug.Log("[audio] " + clip.name);
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot == null) return;
            Debug.Log("[audio] " + oneShot.name);
        }

        public void Stop()
        {
            playedAt = -1f;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () => volume = 1f;
        }
    }
}
