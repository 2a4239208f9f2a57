// Stand-in for the Unity engine: AudioSource (plays are kept so a test can read them, nothing is
// heard), AudioClip (a blank placeholder with a length), AudioListener and UnityEngine.Audio.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { }

    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length;
        AudioClip() { }
        /// <summary>Length in seconds.</summary>
        public float length => m_Length;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, m_Length = (float)lengthSamples / frequency };
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f, m_Pitch = 1f, m_SpatialBlend, m_Spread, m_DopplerLevel = 1f, m_MinDistance = 1f, m_MaxDistance = 500f;
        [SerializeField] AudioRolloffMode m_RolloffMode;
        [NonSerialized] float _playEnd = float.NegativeInfinity;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = value; }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = value; }
        public float spread { get => m_Spread; set => m_Spread = value; }
        public float dopplerLevel { get => m_DopplerLevel; set => m_DopplerLevel = value; }
        public float minDistance { get => m_MinDistance; set => m_MinDistance = value; }
        public float maxDistance { get => m_MaxDistance; set => m_MaxDistance = value; }
        public AudioRolloffMode rolloffMode { get => m_RolloffMode; set => m_RolloffMode = value; }

        /// <summary>Stand-in only: how many times Play or PlayOneShot was called, and the clip last played.</summary>
        public int playCount { get; private set; }
        public AudioClip lastPlayed { get; private set; }

        /// <summary>True from Play until Stop or the clip's length (at this pitch) has passed.</summary>
        public bool isPlaying => Time.unscaledTime < _playEnd;

        public void Play()
        {
            Played(m_Clip);
            _playEnd = m_Clip ? Time.unscaledTime + m_Clip.length / Mathf.Max(Mathf.Abs(m_Pitch), 0.01f) : float.NegativeInfinity;
        }
        public void PlayOneShot(AudioClip clip, float volumeScale) => Played(clip);
        public void Stop() => _playEnd = float.NegativeInfinity;
        void Played(AudioClip c) { playCount++; lastPlayed = c; }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer group placeholder (the scripts import this namespace).</summary>
    public class AudioMixerGroup : Object { }
}
