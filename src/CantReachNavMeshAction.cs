/*
 * AI action whose per-tick, enter and exit hooks are all empty, so the pawn does nothing while
 * this action runs.
 */
using UnityEngine;
using Desynched.AI;

public class CantReachNavMeshAction : Action
{
    public override void Act(StateController controller, float deltaTime)
    {
    }

    public override void OnStateEnter(StateController controller)
    {
    }

    public override void OnStateExit(StateController controller)
    {
    }
}
