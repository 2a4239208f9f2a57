/*
 * Decision that succeeds when a closest player is set and lies within the enemy's aggro range,
 * measured as the 2D distance from that player to the pawn.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Decisions/AggroRange")]
    public class AggroRangeDecision : Decision
    {
        public override bool Decide(StateController controller, float deltaTime) =>
            CheckIfPlayerIsInAggroRange(controller);

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }

        public bool CheckIfPlayerIsInAggroRange(StateController controller)
        {
            // closestPlayer is null when no player qualified this tick, which gives false. The
            // range test is inclusive: at distance 4 with aggroRange 4, it passes.
            if (controller.closestPlayer)
            {
                if (Vector2.Distance(controller.closestPlayer.transform.position, controller.Pawn.transform.position)
                    <= controller.enemyStats.aggroRange)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
