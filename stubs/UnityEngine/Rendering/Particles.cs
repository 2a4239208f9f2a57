// Stand-in for the Unity engine: ParticleSystem (emits are counted, nothing is simulated) and its
// renderer.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [NonSerialized] int _count;

        /// <summary>Every particle emitted so far.</summary>
        public int particleCount => _count;

        public void Emit(EmitParams emitParams, int count) => _count += count;

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public float rotation { get; set; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer { }
}
