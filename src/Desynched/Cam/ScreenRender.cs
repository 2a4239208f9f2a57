/*
 * Drives two properties of a per-instance copy of the screen material: the time-jump transition
 * progress and the desync effect strength. Each one animates in a coroutine on the singleton, with
 * at most one of each kind running; calls made during a run only change the static state that
 * coroutine reads. StartTimeJumpTransition takes progress from 0 to 1 over half a second.
 * UpdateTimeMode moves the effect toward 0 for Synch or 1 for Desynch at one full swing per half
 * second, or jumps there when instant.
 */
using Desynched.Cam;
using Desynched.Network;
using Desynched.Time;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Desynched.Cam
{
    public class ScreenRender : MonoBehaviour
    {
        public static ScreenRender I = null;
        public static RectTransform RectTransform;

        /// <summary>
        /// Property IDs are looked up once and reused for every SetFloat call.
        /// </summary>
        protected static readonly int TransitionProgress = Shader.PropertyToID("ScreenTransitionProgress");
        protected static readonly int DesyncEffect = Shader.PropertyToID("Desync_Effect_Strength");

        [SerializeField] private Material ScreenMaterialPrefab;
        private const float TRANSITION_DURATION = 0.5f;
        private const float SYNC_DURATION = 0.5f;

        private static Material _screenRenderMat;
        private static Coroutine _coroutineTransition = null;
        private static Coroutine _coroutineSync = null;

        private static float _elapsedTransitionTime = 0f;
        private static float _syncProgress = 0f;
        private static TimeMode _targetTimeMode = TimeMode.Synch;

        private void Awake()
        {
            if (I && I != this)
            {
                Destroy(gameObject);
                return;
            }
            I = this;
            RectTransform = GetComponent<RectTransform>();

            // instantiate a new copy of the material
            _screenRenderMat = RectTransform.GetComponent<RawImage>().material = Instantiate(ScreenMaterialPrefab);
        }


        private void OnEnable()
        {
            DesynchedNetworkManager.OnBeforeClientChangeScene += SceneCleanup;
            DesynchedNetworkManager.OnBeforeServerChangeScene += SceneCleanup;
        }

        private void SceneCleanup()
        {
            // Snaps the effect to Synch before a scene change. A Sync coroutine that is still
            // running then finds its target reached and ends.
            UpdateTimeMode(TimeMode.Synch, true);
        }

        private void OnDisable()
        {
            DesynchedNetworkManager.OnBeforeClientChangeScene -= SceneCleanup;
            DesynchedNetworkManager.OnBeforeServerChangeScene -= SceneCleanup;
        }

        public static void StartTimeJumpTransition()
        {
            // Resetting while a transition is running makes that same coroutine start over, so
            // repeated jumps lengthen it instead of starting a second one.
            _elapsedTransitionTime = 0f;

            if (_coroutineTransition == null)
            {
                // Start a new coroutine
                _coroutineTransition = I.StartCoroutine(Transition());
            }
        }

        private static IEnumerator Transition()
        {
            // Progress goes from 0 to 1 over 0.5 s.
            while (_elapsedTransitionTime < TRANSITION_DURATION)
            {
                // It yields first, so the material's first change comes on the next frame. The
                // Math.Min makes the last value exactly 1.
                yield return null;

                _elapsedTransitionTime += UnityEngine.Time.deltaTime;

                var progress = Math.Min(_elapsedTransitionTime / TRANSITION_DURATION, 1f);
                _screenRenderMat.SetFloat(TransitionProgress, progress);
            }

            _coroutineTransition = null;

            yield break;
        }

        public static void UpdateTimeMode(TimeMode timeMode, bool instant = false)
        {
            _targetTimeMode = timeMode;

            if (instant)
            {
                // Snapping to the end value also ends any running Sync loop at its next check,
                // because the target is already reached.
                _syncProgress = _targetTimeMode == TimeMode.Synch ? 0 : 1;
                _screenRenderMat.SetFloat(DesyncEffect, _syncProgress);
            }
            else
            {
                if (_coroutineSync == null)
                {
                    // Start a new coroutine
                    _coroutineSync = I.StartCoroutine(Sync());
                }
            }
        }

        private static IEnumerator Sync()
        {
            // Example: going from 0 toward Desynch at 60 fps adds about 0.033 per frame, so it
            // reaches 1 in about 30 frames. Changing the target midway reverses the same loop.
            while ((_targetTimeMode == TimeMode.Synch && _syncProgress > 0f) ||
                    (_targetTimeMode == TimeMode.Desynch && _syncProgress < 1f))
            {
                var step = UnityEngine.Time.deltaTime / SYNC_DURATION;
                _syncProgress = Mathf.Clamp(_syncProgress + (_targetTimeMode == TimeMode.Synch ? -step : step), 0f, 1f);
                _screenRenderMat.SetFloat(DesyncEffect, _syncProgress);
                yield return null;
            }

            _coroutineSync = null;

            yield break;
        }
    }
}
