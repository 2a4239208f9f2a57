/*
 * Plays named sound effects, either as one-shots on this object's AudioSource or at world
 * positions on pooled temporary sources. Awake keeps the first instance as a static singleton and
 * loads clip arrays from Resources under fixed keys. The static play methods look up a key, skip
 * sounds from another time phase, pick a random clip and play it. Positional sources come from a
 * stack pool and are pushed back once the clip's length divided by its pitch has passed in real
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using System.Linq;
using Desynched.Player;
using Desynched.Time;
using Desynched.Network;
using Mirror;

namespace Desynched.Audio
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// A static singleton used by the static play paths to reach the dictionaries, the pool and
        /// the coroutine host, so Awake must have run before any sound plays.
        /// </summary>
        private static AudioManager I = null;

        private Dictionary<string, AudioClip[]> _soundsDictionary = new Dictionary<string, AudioClip[]>();
        private Dictionary<string, float> _volumeDictionary = new Dictionary<string, float>();
        /// <summary>
        /// Holds inactive sources waiting for reuse. ReturnToPool pushes onto it and
        /// PlayClipAtPoint pops from it.
        /// </summary>
        private Stack<AudioSource> _AudioSourcePool = new Stack<AudioSource>();

        /// A random value is picked which differs by no more than this factor. "0.2" means that the pitch can be reduced by up to 20% or can be increased by same factor.
        public float PitchVariance = 0.15f;

        /// <summary>
        /// This is static and read by PlayRandomSound and by every newly created pooled source, so
        /// the AudioSource must be on the singleton's own object.
        /// </summary>
        private static AudioSource _audioSource;
        GameObject AudioSourceParent;

        private void Awake()
        {
            // A second instance destroys its whole game object and returns before loading
            // anything, so the first instance keeps serving.
            if (I && I != this)
            {
                Destroy(gameObject);
                return;
            }

            I = this;

            LoadSoundClips();

            _audioSource = GetComponent<AudioSource>();

            // start with low volume
            AudioListener.volume = 0.1f;
        }

        private void OnEnable()
        {
            DesynchedNetworkManager.OnBeforeClientChangeScene += SceneCleanup;
            DesynchedNetworkManager.OnBeforeServerChangeScene += SceneCleanup;
        }

        private void OnDisable()
        {
            DesynchedNetworkManager.OnBeforeClientChangeScene -= SceneCleanup;
            DesynchedNetworkManager.OnBeforeServerChangeScene -= SceneCleanup;
        }

        /// <summary>
        /// Clearing before a scene change makes later positional plays build new sources instead of
        /// popping ones from the old scene. The stack only holds references; nothing is destroyed
        /// here.
        /// </summary>
        private void SceneCleanup()
        {
            _AudioSourcePool.Clear();
        }

        private void LoadSoundClips()
        {
            // Each key maps to all clips in that Resources folder. An empty folder gives a
            // zero-length array, and Random.Range(0, 0) then returns 0, so clips[0] would be read
            // out of range.
            _soundsDictionary["steps"] = Resources.LoadAll<AudioClip>("sfx/steps");
            _soundsDictionary["shotgun"] = Resources.LoadAll<AudioClip>("sfx/shots/shotgun");
            _soundsDictionary["revolver"] = Resources.LoadAll<AudioClip>("sfx/shots/revolver");
            _soundsDictionary["machinegun"] = Resources.LoadAll<AudioClip>("sfx/shots/machinegun");
            _soundsDictionary["dronegun"] = Resources.LoadAll<AudioClip>("sfx/shots/dronegun");
            _soundsDictionary["timejump"] = Resources.LoadAll<AudioClip>("sfx/timejump");
            _soundsDictionary["weaponequip"] = Resources.LoadAll<AudioClip>("sfx/interact/weaponequip");
            _soundsDictionary["lever"] = Resources.LoadAll<AudioClip>("sfx/interact/lever");

            // Keys without an entry fall back to a default chosen by the caller: 1 for positional
            // playback and 0.5 for plain playback.
            _volumeDictionary["steps"] = 0.2f;
            _volumeDictionary["revolver"] = 1.0f;
        }


        /// <summary>
        /// On the host (server active) this compares against player 1's time mode, and on a client
        /// against player 2's. For example, on the host a Desynch sound passes only while
        /// P1TimeMode is Desynch.
        /// </summary>
        private static bool SamePhase(TimeMode timeMode)
        {
            return (NetworkServer.active && PlayerController.P1TimeMode == timeMode) ||
                                    (!NetworkServer.active && PlayerController.P2TimeMode == timeMode);
        }

        /// <summary> Plays a sound file at a specific position. </summary>
        public static void PlaySoundAtPosition(Vector2 position, string sound, TimeMode timeMode, bool ignoreTimeMode = false)
        {
            // prevent sounds in other phase unless ignored
            if (!SamePhase(timeMode) && !ignoreTimeMode)
            {
                return;
            }

            AudioClip[] clips;
            if (!I._soundsDictionary.TryGetValue(sound, out clips))
            {
                Debug.LogWarning("Sound file " + sound + " not found!");
                return;
            }

            float vol;
            if (!I._volumeDictionary.TryGetValue(sound, out vol)) vol = 1f;
            PlayRandomSoundAtPosition(position, clips, vol);
        }

        public static void PlaySoundAtPosition(Vector2 position, string sound)
        {
            // Passing ignoreTimeMode as true makes the Synch argument irrelevant: the sound plays
            // whatever phase the local player is in.
            PlaySoundAtPosition(position, sound, TimeMode.Synch, true);
        }

        /// <summary> Plays a sound file. </summary>
        public static void PlaySound(string sound, TimeMode timeMode, bool ignoreTimeMode = false)
        {
            // prevent sounds in other phase unless ignored
            if (!SamePhase(timeMode) && !ignoreTimeMode)
            {
                return;
            }

            AudioClip[] clips;
            if (!I._soundsDictionary.TryGetValue(sound, out clips))
            {
                Debug.LogWarning("Sound file " + sound + " not found!");
                return;
            }

            float vol;
            if (!I._volumeDictionary.TryGetValue(sound, out vol)) vol = 0.5f;
            PlayRandomSound(clips, vol);
        }

        public static void PlaySound(string sound)
        {
            PlaySound(sound, TimeMode.Synch, true);
        }

        /// <summary> Plays a sound file from an array of sound sources at a specific position. </summary>
        private static void PlayRandomSoundAtPosition(Vector2 position, AudioClip[] clips, float vol)
        {
            // The integer Random.Range excludes its maximum, so rnd is always a valid index into a
            // non-empty array.
            int rnd = Random.Range(0, clips.Length);
            PlayClipAtPoint(clips[rnd], position, vol);
        }

        /// <summary> Plays a sound file from an array of sound sources. </summary>
        private static void PlayRandomSound(AudioClip[] clips, float vol)
        {
            int rnd = Random.Range(0, clips.Length);
            _audioSource.PlayOneShot(clips[rnd], vol);
        }

        /// <summary> Plays an audio clip at a certain position. </summary>
        private static AudioSource PlayClipAtPoint(AudioClip clip, Vector2 pos, float vol)
        {
            AudioSource src;
            // A popped source was deactivated by ReturnToPool, so it has to be switched back on
            // before it can play.
            if (I._AudioSourcePool.Count > 0)
            {
                src = I._AudioSourcePool.Pop();
                src.gameObject.SetActive(true);
            }
            else
            {
                var audio = new GameObject("TempAudioSource");
                src = audio.AddComponent<AudioSource>();

                // The shared parent is created on first use and again whenever the old one has
                // been destroyed, for example by a scene load.
                if (!I.AudioSourceParent)
                    I.AudioSourceParent = new GameObject("AudioSourceParent");

                audio.transform.SetParent(I.AudioSourceParent.transform);

                // New sources copy their 3D falloff settings from the manager's own source, so
                // positional sounds fade with distance in the same way. Pooled sources keep the
                // settings they already have.
                src.spread = _audioSource.spread;
                src.dopplerLevel = _audioSource.dopplerLevel;
                src.spatialBlend = _audioSource.spatialBlend;
                src.rolloffMode = _audioSource.rolloffMode;
                src.minDistance = _audioSource.minDistance;
                src.maxDistance = _audioSource.maxDistance;
            }

            src.volume = vol;
            // Example: with a PitchVariance of 0.15 the pitch is drawn from 0.85 to 1.15, both
            // ends included.
            src.pitch = Random.Range(1f - I.PitchVariance, 1f + I.PitchVariance);
            src.transform.position = pos;
            src.clip = clip;
            src.Play();
            // Realtime wait, so the source is returned on schedule even when timeScale changes.
            // The delay is scaled by pitch, so a lowered-pitch clip plays to its end.
            I.StartCoroutine(I.ReturnToPool(src, clip.length / src.pitch));
            return src;
        }

        private IEnumerator ReturnToPool(AudioSource src, float delay)
        {
            // Example: a 1 s clip at pitch 0.85 returns to the pool after about 1.18 s of real
            // time.
            yield return new WaitForSecondsRealtime(delay);
            ReturnToPool(src);
        }

        private void ReturnToPool(AudioSource src)
        {
            // Stopping and clearing the clip before deactivating means a reused source never plays
            // its old clip again.
            src.Stop();
            src.clip = null;
            src.gameObject.SetActive(false);
            _AudioSourcePool.Push(src);
        }
    }


}
