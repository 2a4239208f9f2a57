using UnityEngine;

namespace Desynched.Time
{
    /// <summary>
    /// The ticks a time object was active in, and the tick it died at (int.MaxValue: alive).
    /// </summary>
    public class TimeObjectTickData
    {
        public int tickDiedAt = int.MaxValue;
        public int firstActiveTick = int.MaxValue;
        public int lastActiveTick = int.MinValue;

        public void UpdateActiveTickRange(int tick)
        {
            if (firstActiveTick > tick) firstActiveTick = tick;
            if (lastActiveTick < tick) lastActiveTick = tick;
        }
    }

    /// <summary>
    /// A dynamic object's recorded position and velocity at one tick.
    /// </summary>
    public class PhysicsTimeState
    {
        public Vector2 position;
        public Vector2 velocity;
        public bool simulated = true;
    }
}
