/*
 * Each tick, aims the pawn at the closest player and fires its primary action, and does nothing
 * while no player is tracked.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Actions/Attack")]
    public class AttackAction : Action
    {
        public override void Act(StateController controller, float deltaTime)
        {
            Attack(controller);
        }

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }

        void Attack(StateController controller)
        {
            if (!controller.closestPlayer)
            {
                return;
            }


            // The aim direction is the offset from the pawn to the player, and the player's
            // position is also passed as the aim point.
            controller.Pawn.AimInput(controller.closestPlayer.transform.position - controller.Pawn.transform.position, controller.closestPlayer.transform.position, true);
            // The press and the release are sent in the same tick, so each Act call is one
            // separate trigger pull.
            controller.Pawn.PrimaryActionInput(true);
            controller.Pawn.PrimaryActionInput(false);
        }


    }
}
