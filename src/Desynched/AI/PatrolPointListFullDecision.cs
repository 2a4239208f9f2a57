/*
 * Decision that succeeds when the controller holds exactly numberOfPatrolPoints patrol points.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Decisions/PatrolPointListFull")]
    public class PatrolPointListFullDecision : Decision
    {
        public override bool Decide(StateController controller, float deltaTime)
        {
            // Exact equality: with a target of 4, a list of either 3 or 5 points gives false.
            if (controller.patrolPointList.Count == controller.numberOfPatrolPoints)
            {
                return true;
            }

            return false;
        }

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }
    }
}
