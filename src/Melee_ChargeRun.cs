/*
 * Charge attack for Enemy_Inmate pawns. On entering, it starts the charge with a
 * damage-and-knockback effect, turns off the NavMeshAgent and switches to charge speed. Each tick
 * it moves and aims along the stored steeringDirection. Exit turns the agent back on and restores
 * the controller's normal speed.
 */
using UnityEngine;
using Desynched.AI;
using Desynched.Units.Enemies;
using Desynched.Health;
using Desynched.Units;

[CreateAssetMenu(menuName = "AI/Actions/Melee_ChargeRun")]
public class Melee_ChargeRun : Action
{
    public override void Act(StateController controller, float deltaTime)
    {
        // steeringDirection must already be in bb_Vector2s, because the indexer throws when the
        // key is missing.
        Vector2 steeringDirection = controller.bb_Vector2s["steeringDirection"];
        controller.Pawn.AimInput(steeringDirection, (Vector2)controller.Pawn.transform.position + steeringDirection * 100, true);
        controller.Pawn.MovementInput(steeringDirection);
    }

    public override void OnStateEnter(StateController controller)
    {
        Enemy_Inmate inmate = ((Enemy_Inmate)controller.Pawn);
        inmate.StartCharging(new StatusEffect
        {
            Damage = controller.enemyStats.meleeDamage,
            Force = new Force(controller.enemyStats.knockBackDuration, controller.enemyStats.knockBackDistance * controller.bb_Vector2s["steeringDirection"], controller.enemyStats.knockBackDisableMovement)
        });

        // The collision handler is attached only once per controller, so repeated entries don't
        // stack handlers. On collision it sets hasCollided and ends the charge.
        if (!controller.bb_Bools.TryGetValue("collisionSubscribed", out var collisionSubscribed) || !collisionSubscribed)
        {
            inmate.OnChargeCollision += () =>
            {
                controller.bb_Bools["hasCollided"] = true;
                inmate.IsCharging = false;
            };
            controller.bb_Bools["collisionSubscribed"] = true;
        }

        controller.nAgent.enabled = false;
        controller.Pawn.MoveSpeed = controller.enemyStats.chargeSpeed;
    }

    public override void OnStateExit(StateController controller)
    {
        controller.nAgent.enabled = true;
        controller.Pawn.MoveSpeed = controller.moveSpeed;
    }
}
