/*
 * Describes a timed push: a displacement vector, its total and remaining duration, and whether it
 * locks the target's movement.
 */
using System;
using UnityEngine;

namespace Desynched.Units
{
    [Serializable]
    public class Force
    {
        public float Duration_Total;
        public float Duration_Remaining;

        public Vector2 TotalDistanceMoved;

        public bool LockMovement;

        public Force(float duration, Vector2 totalDistanceMoved, bool lockMovement = false)
        {
            Duration_Total = duration;
            TotalDistanceMoved = totalDistanceMoved;
            LockMovement = lockMovement;

            // Remaining time starts at the full duration.
            Duration_Remaining = duration;
        }

        /// <summary>
        /// Leaves all fields at zero, false or a zero vector.
        /// </summary>
        public Force()
        {
            
        }

        public override string ToString()
        {
            return
                $"Force: amount: {TotalDistanceMoved} | disable movement: {LockMovement} | dur: {Duration_Remaining}/{Duration_Total}";
        }
    }
}
