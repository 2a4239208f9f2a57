/*
 * AI action that keeps a drone circling the closest player. On entering the state, and again
 * whenever the NavMeshAgent is within 0.4 of its destination, it picks a new point around the
 * player. Every tick it aims at the player and moves toward the agent's next steering corner.
 * Nothing happens while there is no closest player.
 */
using UnityEngine;
using Desynched.AI;
using Mirror;
using Desynched.Health;
using Desynched.Units;

[CreateAssetMenu(menuName = "AI/Actions/Drone_MoveAroundPlayer")]
public class Drone_MoveAroundPlayer : Action
{
    public override void Act(StateController controller, float deltaTime)
    {
        if (!controller.closestPlayer)
            return;

        controller.nAgent.isStopped = false;
        
        if (controller.nAgent.remainingDistance <= 0.4f)
        {
            controller.nAgent.SetDestination(GetNewPosition(controller));
        }
        
        controller.Pawn.AimInput(controller.closestPlayer.transform.position - controller.Pawn.transform.position,
            controller.closestPlayer.transform.position);
        
        Vector3 direction = controller.nAgent.steeringTarget - controller.Pawn.transform.position;
        controller.Pawn.MovementInput(direction.normalized);
    }
    
    public Vector2 GetNewPosition(StateController controller) // get new position
    {
        var targetPlayer = controller.closestPlayer;
        var selfTransPos = controller.Pawn.gameObject.transform.position;
        var playerPos = targetPlayer.gameObject.transform.position;

        // The angle points from the player to the drone, shifted at random by up to 1.5 radians
        // either way, so the drone drifts sideways around the player.
        var angle = Mathf.Atan2(selfTransPos.y - playerPos.y,
            selfTransPos.x - playerPos.x) + UnityEngine.Random.Range(-1.5f, +1.5f);

        var distance = Vector2.Distance(playerPos, selfTransPos);
        // Drones at or beyond attack range are placed at attackRange + 2; closer ones keep their
        // current distance. Example: with range 5, a distance of 8 becomes 7, while a distance of
        // 3 stays 3.
        if (distance >= controller.enemyStats.attackRange)
        {
            distance = controller.enemyStats.attackRange + 2;
        }

        return (Vector2)playerPos + new Vector2(distance * Mathf.Cos(angle), distance * Mathf.Sin(angle));
    }

    public override void OnStateEnter(StateController controller)
    {
        if (!controller.closestPlayer)
            return;

        controller.nAgent.isStopped = false;
        
        controller.nAgent.SetDestination(GetNewPosition(controller));

        controller.Pawn.AimInput(controller.closestPlayer.transform.position - controller.Pawn.transform.position,
            controller.closestPlayer.transform.position);

        Vector3 direction = controller.nAgent.steeringTarget - controller.Pawn.transform.position;
        controller.Pawn.MovementInput(direction.normalized);
    }

    public override void OnStateExit(StateController controller)
    {
    }
}
