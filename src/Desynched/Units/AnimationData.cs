/*
 * Value type holding a unit's animation flags and state time, with equality that compares all five
 * fields exactly and a hash built from the same five fields.
 */
using System;
using Mirror;
using UnityEngine;

namespace Desynched.Units
{
	public struct AnimationData : IEquatable<AnimationData>
	{
		public bool IsWalking;
		public bool IsDead;
		public bool IsCharging;
		public bool IsFlexing;
		public float StateTime;

		/// <summary>
		/// Combines field hashes by multiplying the running value by 397 and XOR-ing in the next
		/// one; multiplication binds tighter than ^, and overflow wraps in the default unchecked
		/// context.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = IsWalking.GetHashCode();
			hashCode = hashCode * 397 ^ IsDead.GetHashCode();
			hashCode = hashCode * 397 ^ IsCharging.GetHashCode();
			hashCode = hashCode * 397 ^ IsFlexing.GetHashCode();
			hashCode = hashCode * 397 ^ StateTime.GetHashCode();
			return hashCode;
		}

		public bool Equals(AnimationData other)
		{
			return IsWalking == other.IsWalking && IsDead == other.IsDead && IsCharging == other.IsCharging &&
			       IsFlexing == other.IsFlexing && StateTime == other.StateTime;
		}

		public override bool Equals(object obj)
		{
			return obj is AnimationData other && Equals(other);
		}

		public static bool operator ==(AnimationData left, AnimationData right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(AnimationData left, AnimationData right)
		{
			return !left.Equals(right);
		}
	}
}
