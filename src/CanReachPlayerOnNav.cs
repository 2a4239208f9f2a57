/*
 * AI decision that is true when the NavMeshAgent can compute a complete path to the closest
 * player. It is false when there is no player or the path is partial or invalid.
 */
using Desynched.AI;
using UnityEngine;
using UnityEngine.AI;

[CreateAssetMenu(menuName = "AI/Decisions/CanReachPlayer")]
public class CanReachPlayerOnNav : Decision
{
    public override bool Decide(StateController controller, float deltaTime)
    {
        NavMeshPath path = new NavMeshPath();
        if (!controller.closestPlayer)
            return false;

        // The path is computed fresh into a new NavMeshPath on each call, so the agent's current
        // destination is left unchanged.
        controller.nAgent.CalculatePath(controller.closestPlayer.gameObject.transform.position, path);
        
        if (path.status != NavMeshPathStatus.PathComplete) 
        {
            Debug.Log(controller.Pawn.gameObject.name + " cant reach target! we return false");
            return false;
        }
        else
        {
            Debug.Log("Path is found!");
            return true;
        }
    }

    public override void OnStateEnter(StateController controller)
    {
    }

    public override void OnStateExit(StateController controller)
    {
    }
}
