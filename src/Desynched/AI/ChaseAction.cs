/*
 * Chases the closest player over the navmesh. Entering the state sets the pawn's speed from the
 * controller, and each tick retargets the agent, aims at the player and moves the pawn in a unit
 * direction.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Actions/Chase")]
    public class ChaseAction : Action
    {

        public override void Act(StateController controller, float deltaTime)
        {
            Chase(controller);
        }

        public override void OnStateEnter(StateController controller)
        {
            controller.Pawn.MoveSpeed = controller.moveSpeed;
        }

        public override void OnStateExit(StateController controller) { }

        void Chase(StateController controller)
        {
            if (!controller.closestPlayer)
            {
                return;
            }

            controller.nAgent.SetDestination(controller.closestPlayer.transform.position);
            controller.nAgent.isStopped = false;

            controller.Pawn.AimInput(controller.closestPlayer.transform.position - controller.Pawn.transform.position, controller.closestPlayer.transform.position, true);
            // steeringTarget is the next corner of the agent's path, so the pawn's own movement
            // input follows the path around obstacles instead of heading straight at the player.
            Vector3 dir = controller.nAgent.steeringTarget - controller.Pawn.transform.position;
            controller.Pawn.MovementInput(dir.normalized);


        }

    }
}
