// Stand-in for the Unity engine: Animator (parameters and the state last played, kept and read
// back), RuntimeAnimatorController, AnimationClip, AnimatorStateInfo and the legacy Animation.
// Nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        [SerializeField] float m_Length = 1f;
        public float length => m_Length;
    }

    /// <summary>The Animator's controller; fill m_AnimationClips through the Inspector (StandIn.Set).</summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_AnimationClips = new AnimationClip[0];
        public AnimationClip[] animationClips => m_AnimationClips;
    }

    public struct AnimatorStateInfo
    {
        internal float clipLength;
        public float length => clipLength;
    }

    public sealed class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] float m_Speed = 1f;
        [NonSerialized] readonly Dictionary<int, bool> _bools = new();
        [NonSerialized] int _state;

        /// <summary>A stable id per name (CRC-32, as Unity uses).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (0u - (crc & 1)));
            }
            return (int)~crc;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set => m_Controller = value; }
        public float speed { get => m_Speed; set => m_Speed = value; }

        public void SetBool(int id, bool value) => _bools[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(int id) => _bools.TryGetValue(id, out var v) && v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        /// <summary>Stays set (GetBool reads it) until reset: nothing consumes it here.</summary>
        public void SetTrigger(string name) => SetBool(name, true);

        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer, float normalizedTime) { _state = stateNameHash; }

        /// <summary>The state last played; its length is that of the controller's clip of the same name (1 s if none).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var clip = m_Controller?.animationClips.FirstOrDefault(c => c && StringToHash(c.name) == _state);
            return new AnimatorStateInfo { clipLength = clip ? clip.length : 1f };
        }
    }

    /// <summary>The legacy Animation component: plays are kept, not run.</summary>
    public sealed class Animation : Behaviour
    {
        [NonSerialized] bool _playing;
        public bool isPlaying => _playing;
        public bool Play() { _playing = true; return true; }
        public void Stop() => _playing = false;
        public void Rewind() { }
    }
}
