using Desynched.AI;
using UnityEngine;

namespace Project.Scripts.AI.Decisions
{
    [CreateAssetMenu(menuName = "AI/Decisions/Melee_ChargeFinishedDecision")]
    public class Melee_ChargeFinishedDecision : Decision
    {
        /// <summary>
        /// Counts down once per Decide call, not by deltaTime. With chargeDelay 3, calls return
        /// false, false, true, and the counter resets to 3. A chargeDelay of 1 or less fires on the
        /// first call. OnStateEnter must have set the key first.
        /// </summary>
        public override bool Decide(StateController controller, float deltaTime)
        {
            int ticksRemaining = controller.bb_Ints["chargeTimeRemaining"];
            ticksRemaining--;

            // Without a player, playerPos keeps its last value, so the dash aims at the last seen
            // position.
            if (controller.closestPlayer != null)
            {
                // Update target if it exists
                controller.bb_Vector2s["playerPos"] = controller.closestPlayer.transform.position;
            }

            if (ticksRemaining <= 0)
            {
                //time to dash
                controller.bb_Bools["charging"] = false;
                controller.bb_Ints["chargeTimeRemaining"] = controller.enemyStats.chargeDelay;
                return true;
            }
            else
            {
                //time to keep charging, don't scoot, don't change state
                controller.bb_Ints["chargeTimeRemaining"] = ticksRemaining;
                return false;
            }
        }

        /// <summary>
        /// Sets the counter only when absent, so a count left by an interrupted charge carries into
        /// the next entry.
        /// </summary>
        public override void OnStateEnter(StateController controller)
        {
            if (!controller.bb_Ints.ContainsKey("chargeTimeRemaining"))
            {
                controller.bb_Ints["chargeTimeRemaining"] = controller.enemyStats.chargeDelay;
            }
        }

        public override void OnStateExit(StateController controller)
        {
            //If there is a target pos, update the steering direction to be towards that pos when charge is over
            if (controller.bb_Vector2s.TryGetValue("playerPos", out Vector2 targetPos))
            {
                // If the pawn already stands on targetPos, normalizing gives a zero vector, so the
                // steering direction becomes zero.
                var steeringDir = (targetPos - (Vector2)controller.Pawn.transform.position).normalized;
                controller.bb_Vector2s["steeringDirection"] = steeringDir;
            }
        }
    }
}
