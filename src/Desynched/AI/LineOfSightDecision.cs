/*
 * Decision that casts a ray up to 100 units along the pawn's aim, limited to the Default and
 * Player_Synched layers, and succeeds when the first hit is hostile to the pawn.
 */
using Desynched.Units;
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Decisions/LineOfSight")]
    public class LineOfSightDecision : Decision
    {
        public override bool Decide(StateController controller, float deltaTime) => CheckLineOfSight(controller);

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }

        private bool CheckLineOfSight(StateController controller)
        {
            Debug.DrawRay(controller.Pawn.transform.position,
                controller.Pawn.AimDirection * 100, Color.blue, UnityEngine.Time.deltaTime);

            int mask = LayerMask.GetMask(new string[] { "Default", "Player_Synched" } );

            RaycastHit2D rayHit = Physics2D.Raycast(controller.Pawn.transform.position,
                controller.Pawn.AimDirection, 100, mask);
            
            // RaycastHit2D converts to false when nothing was hit, which ends the check before the
            // collider is read.
            if (!rayHit)
            {
                return false;
            }

            // There is no second cast past the pawn's own collider here; the first hit on the
            // masked layers decides.
            if (UnitsHelper.GetUnitReaction(rayHit.collider?.gameObject, controller.Pawn.gameObject)
                == UnitReaction.Hostile)
            {
                return true;
            }

            return false;
        }
    }
}
