/*
 * Runs on the server: it creates an enemy pawn at the first patrol point and spawns it over the
 * network. Each physics tick it steers the pawn toward the NavMeshAgent's next corner. When the
 * agent arrives, it moves on to the next patrol point.
 */
using Desynched.Controller;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

public class AIPawnControllerSimplePatrol : PawnController
{
    public string PrefabName;
    public Vector3[] PatrolPath;
    private int pathIndex;
    private NavMeshAgent nAgent;

    public override void OnStartServer()
    {
        var position = PatrolPath.Length > 0 ? PatrolPath[0] : transform.position;

        Pawn = EnemyPawn.Create(this, position, out nAgent, PrefabName, true);
        NetworkServer.Spawn(Pawn.gameObject);

        SetNewPath();
    }

    private void FixedUpdate()
    {
        if (!isServer || PatrolPath.Length == 0) return;

        if (nAgent.remainingDistance <= 0.1f)
        {
            SetNewPath();
        }

        Vector3 direction = nAgent.steeringTarget - Pawn.transform.position;
        Pawn.MovementInput(direction.normalized);

        Pawn.AimInput(direction.normalized, nAgent.steeringTarget);
    }

    private void SetNewPath()
    {
        if (PatrolPath.Length == 0)
            return;

        // The modulo wraps the index, so with 3 points the destinations go 0, 1, 2, 0 and so on.
        nAgent.SetDestination(PatrolPath[pathIndex % PatrolPath.Length]);
        ++pathIndex;
    }
}
