/*
 * Contract for a timed status effect with hooks for apply, each tick and removal, plus three
 * immobilize states.
 */
using UnityEngine;

namespace Desynched.Health
{
	public interface IStatusEffect
	{
		public StatusEffect OnApply();

		public int GetRemainingTicks();
		public StatusEffect Tick();

		public StatusEffect OnRemove();
	}

	public enum ImmobilizeEffect { None, Enable, Disable }
}
