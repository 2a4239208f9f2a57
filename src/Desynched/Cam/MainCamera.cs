/*
 * Keeps the camera on a target transform and shifts ScreenRender's RectTransform by a pixel offset
 * to make the screen shake. Three offsets are added each frame: an aim offset pointing away from
 * the aim point, a recoil offset that decays toward zero, and the sum of all live Perlin-noise
 * shakes. Other code feeds these through the static AimInput, AddRecoil and AddNoise. Update
 * follows the target, sums and prunes the noise, applies the total and then decays the recoil, so
 * new recoil shows at full size for one frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable SA1310 // Field names should not contain underscore

// This script should always be placed on the Main Camera object.

namespace Desynched.Cam
{
    public class MainCamera : MonoBehaviour
    {
        /// The maximal distance the aim point can have to the pawn itself.
        [SerializeField]
        private float _maxAimOffset = 20f;

        /// How far the aim point moves towards the target (0-1).
        [SerializeField, Range(0f, 1f)]
        private float _aimOffsetInfluence = 0.2f;

        /// Speed at which recoil will fade away.
        [SerializeField]
        private float _recoilDiminishSpeed = 2f;

        /// The camera itself.
        public static Camera cam = null;

        /// The singleton-like object of this class.
        public static MainCamera I = null;

        /// Pixel-to-Unit ratio.
        private const float pixelsPerUnit = 16f;

        /// The game object the camera should follow.
        public Transform Target;

        /// The position of the player's cursor.
        private static Vector2 _aimPoint;

        /// A noise class for visual effects.
        public class Noise
        {
            public float Intensity;
            public float Magnitude;
            public float ExpirationTime;
            /// <summary>
            /// A random Perlin row per instance keeps noises that run at the same time from moving
            /// together; y reads the next row over.
            /// </summary>
            private float _randomOffset;
            private Vector2 _noise;

            public Noise(float intensity, float magnitude, float duration)
            {
                _randomOffset = UnityEngine.Random.Range(1, 999999);
                Magnitude = magnitude;
                Intensity = intensity;
                ExpirationTime = UnityEngine.Time.time + duration;
                _noise = new Vector2();
            }

            public Vector2 Get()
            {
                var time = UnityEngine.Time.time * Intensity;
                // PerlinNoise returns roughly 0 to 1, and the ×2 − 1 maps it to roughly −1 to 1,
                // so each axis swings within about ±Magnitude. Intensity scales time, so a higher
                // value shakes faster.
                _noise.x = Magnitude * ((Mathf.PerlinNoise(_randomOffset, time) * 2f) - 1f);
                _noise.y = Magnitude * ((Mathf.PerlinNoise(_randomOffset + 1f, time) * 2f) - 1f);
                return _noise;
            }

            public static Noise Short
            {
                // A fast, one-unit shake that expires 0.15 s after it is created.
                get { return new Noise(intensity: 50f, magnitude: 1f, duration: .15f); }
            }
        }

        /// <summary>
        /// Shared across all callers; HandleNoise drops each entry once its expiration time has
        /// passed.
        /// </summary>
        private static List<Noise> _noises = new List<Noise>();

        private static Vector2 AimOffset;

        private static Vector2 RecoilOffset;

        private static Vector2 TotalNoiseOffset;

        private void Awake()
        {
            if (I && I != this)
            {
                Destroy(gameObject);
                return;
            }

            I = this;

            cam = GetComponent<Camera>();
            DontDestroyOnLoad(this);
        }

        public static void AimInput(Vector2 aimPoint)
        {
            // Ignored until a MainCamera exists. The offset is recomputed right away, not in
            // Update, so it keeps its value between aim inputs.
            if (!I) return;
            _aimPoint = aimPoint;
            I.CalculateAimOffset();
        }

        public static void AddRecoil(Vector2 recoil, Noise noise)
        {
            if (noise != null) _noises.Add(noise);
            // Recoil is stored negated, so the screen moves opposite to the given vector, and
            // repeated calls add up before decay catches up.
            RecoilOffset += -recoil;
        }

        public static void AddRecoil(Vector2 recoil)
        {
            AddRecoil(recoil, null);
        }

        public static void AddNoise(Noise noise)
        {
            _noises.Add(noise);
        }

        public static void AddNoise(float intensity, float magnitude, float duration)
        {
            AddNoise(new Noise(intensity, magnitude, duration));
        }

        private void Update()
        {
            Follow();
            HandleNoise();
            ApplyOffsetToScreenRender();
            DiminishRecoilOffset();
        }

        private void Follow()
        {
            if (!Target)
            {
                return;
            }

            var targetPos = (Vector2)Target.position;
            transform.position = targetPos;
        }

        private void HandleNoise()
        {
            TotalNoiseOffset = Vector2.zero;
            var now = UnityEngine.Time.time;
            // The predicate also adds up each noise, so a noise still contributes on the frame it
            // is removed.
            _noises.RemoveAll(noise =>
            {
                TotalNoiseOffset += noise.Get();
                return noise.ExpirationTime <= now;
            });
        }

        private void ApplyOffsetToScreenRender()
        {
            // ScreenRender must have run Awake, because its static RectTransform is written here
            // every frame.
            ScreenRender.RectTransform.anchoredPosition = AimOffset + RecoilOffset + TotalNoiseOffset;
        }

        private void CalculateAimOffset()
        {
            if (!Target)
            {
                return;
            }

            var targetPos = (Vector2)Target.position;
            var offset = _aimPoint - targetPos;
            var mouseTargetDistance = offset.magnitude;
            mouseTargetDistance = Mathf.Min(mouseTargetDistance, _maxAimOffset);
            // Example: an aim point 10 units to the right with influence 0.2 at 16 pixels per unit
            // gives 10 × 0.2 × 16 = 32 pixels to the left. Distances cap at 20 units, which gives
            // 64 pixels. An aim point on the target gives a zero vector.
            AimOffset = -offset.normalized * (mouseTargetDistance * _aimOffsetInfluence * pixelsPerUnit);
        }

        private void DiminishRecoilOffset()
        {
            var magnitude = RecoilOffset.magnitude;
            var normalized = RecoilOffset.normalized;

            // Easy out if the recoil has basically already diminished
            if (magnitude <= 0f)
            {
                RecoilOffset.x = 0f;
                RecoilOffset.y = 0f;
                return;
            }

            // The loss rate is speed × max(0.5, magnitude²), so large recoil snaps back fast and
            // small recoil still fades. With speed 2, magnitude 4 loses 32 per second and
            // magnitude 0.2 loses 1 per second; the clamp below stops it at zero.
            magnitude -= UnityEngine.Time.deltaTime * _recoilDiminishSpeed * Mathf.Max(0.5f, magnitude * magnitude);
            magnitude = Mathf.Max(magnitude, 0f);

            RecoilOffset = normalized * magnitude;
        }
    }
}
