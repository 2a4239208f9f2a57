/*
 * Abstract ScriptableObject base for AI actions, with enter, exit and per-tick hooks that take the
 * StateController.
 */
using UnityEngine;

namespace Desynched.AI
{
	public abstract class Action : ScriptableObject
	{
		public abstract void OnStateEnter(StateController controller);

		public abstract void OnStateExit(StateController controller);

		public virtual void Act(StateController controller, float deltaTime)
		{
		}
    }

}
