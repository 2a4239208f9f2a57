using Desynched.Player;
using Desynched.Time;
using Desynched.Units.Enemies;
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Actions/Melee_ChargeAction")]
    public class Melee_ChargeAction : Action
    {
        public override void Act(StateController controller, float deltaTime)
        {
            if (!controller.closestPlayer)
            {
                return;
            }

            // Check if the dictionary has a value for the key "charging"
            bool chargingValue;
            // The first Act only creates the flag as false. Charging sets it true on a later Act,
            // and nothing shown resets it.
            if (!controller.bb_Bools.TryGetValue("charging", out chargingValue))
            {
                // If the key "charging" doesn't exist in the dictionary, add it with a value of false
                controller.bb_Bools.Add("charging", false);
            }
            else if (!controller.bb_Bools["charging"])
            {
                Charging(controller);
            }


            // set aimInput for pawn to always face towards target/player
            controller.Pawn.AimInput(controller.closestPlayer.transform.position - controller.Pawn.transform.position, controller.closestPlayer.transform.position, true);


        }

        public override void OnStateEnter(StateController controller)
        {
            // The pawn must be an Enemy_Inmate, or the cast throws.
            controller.Pawn.MoveSpeed = controller.enemyStats.chargeSpeed;
            ((Enemy_Inmate)controller.Pawn).IsFlexing = true;
        }

        public override void OnStateExit(StateController controller)
        {
            ((Enemy_Inmate)controller.Pawn).IsFlexing = false;
        }

        public void Charging(StateController controller)
        {
            controller.bb_Bools["charging"] = true;
        }

    }
}
