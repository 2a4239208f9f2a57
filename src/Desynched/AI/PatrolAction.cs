/*
 * Walks the pawn through the patrol points in order, looping back to the first. Each tick it
 * steers the pawn toward the navmesh agent's next path corner. The list must not be empty, because
 * both the indexing and the modulo need at least one point.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Actions/Patrol")]
    public class PatrolAction : Action
    {

        public override void Act(StateController controller, float deltaTime)
        {
            Patrol(controller);
        }

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }

        void Patrol(StateController controller)
        {
            controller.nAgent.destination = controller.patrolPointList[controller.nextPatrolPoint];
            controller.nAgent.isStopped = false;

            // The index moves on once the agent is within 0.1 units and no path is still being
            // computed. With 3 points it goes 0, 1, 2, 0, and the aim below already uses the new
            // point.
            if (controller.nAgent.remainingDistance <= 0.1f && !controller.nAgent.pathPending)
                controller.nextPatrolPoint = (controller.nextPatrolPoint + 1) % controller.patrolPointList.Count;

            Vector3 dir = controller.nAgent.steeringTarget - controller.Pawn.transform.position;

            controller.Pawn.AimInput(dir, controller.patrolPointList[controller.nextPatrolPoint], true);
            controller.Pawn.MovementInput(dir.normalized);
        }


    }
}
