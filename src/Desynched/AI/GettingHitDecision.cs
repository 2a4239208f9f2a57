/*
 * Decision that returns true once the pawn has lost any health at all.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Decisions/GettingHit")]
    public class GettingHitDecision : Decision
    {
        public override bool Decide(StateController controller, float deltaTime) => CheckIfGotHit(controller);

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }

        public bool CheckIfGotHit(StateController controller)
        {
            // Strictly below 1: full health gives false, while 0.99 gives true, as does a dead
            // pawn at 0.
            if (controller.Pawn.EntityHealth.PercentHealth < 1)
            {
                return true;
            }

            return false;
        }
    }
}
