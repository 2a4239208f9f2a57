/*
 * Decision that returns true when the pawn's health fraction has reached zero.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Decisions/OnDeath")]
    public class OnDeathDecision : Decision
    {
        public override bool Decide(StateController controller, float deltaTime)
        {
            // Using <= rather than == also covers any negative fraction, such as -0.2.
            if (controller.Pawn.EntityHealth.PercentHealth <= 0)
            {
                return true;
            }

            return false;
        }

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }
    }
}
