/*
 * Holds a velocity and a simulated flag as one value with field-by-field equality. Comparing two
 * snapshots with == therefore tells whether either field changed. Both operators and the object
 * overload route through the typed Equals. The hash mixes both fields.
 */
using UnityEngine;
using System;
using static UnityEngine.Vector2;

namespace Desynched.Network
{
    public struct PhysicsData : IEquatable<PhysicsData>
    {
        public Vector2 Velocity;
        public bool Simulated;

        //constructor
        public PhysicsData(Vector2 velocity, bool simulated)
        {
            Velocity = velocity;
            Simulated = simulated;
        }

        public bool Equals(PhysicsData other)
        {
            // Vector2.Equals compares components exactly, so velocities that differ only by float
            // rounding count as different.
            return Velocity.Equals(other.Velocity) && Simulated == other.Simulated;
        }

        public override bool Equals(object obj)
        {
            return obj is PhysicsData other && Equals(other);
        }

        //how to compare two structs
        public override int GetHashCode()
        {
            unchecked
            {
                // The multiply keeps the fields from cancelling, and unchecked lets the product
                // wrap. A bool hashes to 1 or 0, so flipping Simulated toggles only the lowest bit
                // of the result.
                return (Velocity.GetHashCode() * 397) ^ Simulated.GetHashCode();
            }
        }

        public static bool operator ==(PhysicsData left, PhysicsData right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PhysicsData left, PhysicsData right)
        {
            return !left.Equals(right);
        }
    }
}
