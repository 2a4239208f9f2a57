/*
 * Fills the controller's patrol point list with random navmesh positions near the pawn. It acts
 * only while the list holds fewer than numberOfPatrolPoints entries, and then it tries that many
 * samples at once. Example: with 2 points and a target of 3, it makes three tries and can reach 5
 * points.
 */
using UnityEngine;
using Desynched.AI;
using Desynched.Player;
using System;
using UnityEngine.AI;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/Actions/GetRandomPatrolPoints")]
    public class GetRandomPatrolPointsAction : Action
    {

        public override void Act(StateController controller, float deltaTime)
        {
            GetRandomPatrolPoints(controller);
        }

        public override void OnStateEnter(StateController controller) { }

        public override void OnStateExit(StateController controller) { }

        public void GetRandomPatrolPoints(StateController controller)
        {
            if (controller.patrolPointList.Count < controller.numberOfPatrolPoints)
            {
                for (int i = 0; i < controller.numberOfPatrolPoints; i++)
                {
                    // insideUnitCircle scaled by 4 gives an offset of up to 4 units in x and y,
                    // and z stays at the pawn's z.
                    Vector3 randomDir = controller.Pawn.transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle * 4f);

                    Debug.Log("randomDIR: " + randomDir);

                    NavMeshHit hit;
                    // A point with no navmesh within 4 units is skipped; the next run fills the list up.
                    if (NavMesh.SamplePosition(randomDir, out hit, 4f, NavMesh.AllAreas))
                        controller.patrolPointList.Add(hit.position);
                    Debug.Log("PatrolPOINTLIST: " + controller.patrolPointList.Count);
                }
            }
        }

    }
}
