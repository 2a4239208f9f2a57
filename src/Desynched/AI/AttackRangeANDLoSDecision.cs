/*
 * Decision that succeeds only when the closest player is within attack range and a ray cast along
 * the pawn's aim first hits a unit hostile to the pawn. The range test runs first and &&
 * short-circuits, so no raycast is made while out of range.
 */
using Desynched.Units;
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Decisions/AttackRangeANDLoS")]
    public class AttackRangeANDLoSDecision : Decision
    {
        public override bool Decide(StateController controller, float deltaTime)
        {
            if (CheckIfInAttackRange(controller) && CheckLineOfSight(controller))
            {
                return true;
            }

            return false;
        }

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }

        public bool CheckIfInAttackRange(StateController controller)
        {
            if (controller.closestPlayer == null) return false;

            // Inclusive comparison: with attackRange 6, a player exactly 6 units away counts as in
            // range.
            if (Vector2.Distance(controller.Pawn.transform.position, controller.closestPlayer.transform.position) <=
                controller.enemyStats.attackRange)
            {
                return true;
            }

            return false;
        }

        private bool CheckLineOfSight(StateController controller)
        {
            // Editor-only aid drawn for one frame; its length scales with AimDirection's
            // magnitude, while the cast below stops at 100 units.
            Debug.DrawRay(controller.Pawn.transform.position,
                controller.Pawn.AimDirection * 100, Color.blue, UnityEngine.Time.deltaTime);

            RaycastHit2D rayHit = Physics2D.Raycast(controller.Pawn.transform.position,
                controller.Pawn.AimDirection, 100);

            // If the first hit is the enemy's own body, cast again from its size further along the
            // aim to skip past it.
            if (rayHit.rigidbody == controller.debugCharacterRB)
            {
                // The new origin is pushed past the hit point by the diagonal of the collider's
                // bounds; for 1×1 bounds that is about 1.41 units along the aim.
                rayHit = Physics2D.Raycast(rayHit.point + (controller.Pawn.AimDirection.normalized * rayHit.collider.bounds.size.magnitude),
                    controller.Pawn.AimDirection, 100);
            }

            // A miss leaves collider null, so it is checked before its gameObject is read.
            if (rayHit.collider != null
                && UnitsHelper.GetUnitReaction(rayHit.collider.gameObject, controller.Pawn.gameObject)
                == UnitReaction.Hostile)
            {
                return true;
            }

            return false;
        }
    }
}
