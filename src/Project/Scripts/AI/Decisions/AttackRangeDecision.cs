using Desynched.AI;
using UnityEngine;

//In MELEE states: THIS decides that the enemy is close enough to start chasing the player.
//In RANGE states: THIS decides that the enemy is close enough to start shooting the player.

namespace Project.Scripts.AI.Decisions
{
    [CreateAssetMenu(menuName = "AI/Decisions/AttackRange")]
    public class AttackRangeDecision : Decision
    {
        /// <summary>
        /// True only when a closest player exists and is within attackRange, inclusive. Distance is
        /// taken in 2D, so z is ignored.
        /// </summary>
        public override bool Decide(StateController controller, float deltaTime)
        {
            if (controller.closestPlayer == null) return false;


            var distance = Vector2.Distance(controller.Pawn.transform.position,
                controller.closestPlayer.transform.position);
            return distance <= controller.enemyStats.attackRange;
        }

        public override void OnStateEnter(StateController controller)
        {
        }

        public override void OnStateExit(StateController controller)
        {
        }
    }
}
