// Stand-in for the Unity engine: navigation (NavMesh, NavMeshAgent, NavMeshPath) over an open plane:
// every path is straight and complete, and the agent moves nothing itself.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathInvalid = 2 }

    public sealed class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>Every point is on the mesh: gives the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    /// <summary>Plans a straight path to its destination; the game moves its pawn by velocity towards steeringTarget.</summary>
    public sealed class NavMeshAgent : Behaviour
    {
        [System.NonSerialized] Vector3 _destination;
        [System.NonSerialized] bool _hasPath;

        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;
        public bool isStopped { get; set; }
        public bool pathPending => false;
        public Vector3 destination { get => _hasPath ? _destination : transform.position; set => SetDestination(value); }
        public Vector3 steeringTarget => destination;
        /// <summary>Straight-line distance from the agent's transform to the destination in the plane; 0 with no path.</summary>
        public float remainingDistance => _hasPath ? Vector2.Distance(transform.position, _destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            _hasPath = true;
            return true;
        }
        public void ResetPath() => _hasPath = false;
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }
}
