/*
 * Each tick, zeroes the pawn's movement input and stops the navmesh agent and clears its path.
 * Chase and patrol then set a destination and unstop the agent again.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Actions/StopMoving")]
    public class StopMovingAction : Action
    {
        public override void Act(StateController controller, float deltaTime)
        {
            StopMoving(controller);
        }

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }

        void StopMoving(StateController controller)
        {
            controller.Pawn.MovementInput(Vector2.zero);
            controller.nAgent.isStopped = true;
            controller.nAgent.ResetPath();
        }
    }
}
