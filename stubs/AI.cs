// Stand-in for Unity's navigation (not Unity): the walkable mesh is the whole floor y = 0.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return System.Math.Abs(sourcePosition.y) <= maxDistance;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public enum NavMeshPathStatus { PathComplete, PathInvalid }

    public class NavMeshPath
    {
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
        internal Vector3 end;
    }

    // A live, enabled agent that is not stopped walks straight to the end of its path; turning it
    // off drops the path.
    public class NavMeshAgent : Behaviour
    {
        /// <summary>
        /// angularSpeed is never read: the agent moves without turning, while Unity's agent turns
        /// to face its way by default.
        /// </summary>
        public float speed = 3.5f, angularSpeed = 120f;
        public bool isStopped;
        bool hasPath;
        Vector3 end;

        public override bool enabled
        {
            get => base.enabled;
            set
            {
                base.enabled = value;
                if (!value) hasPath = false;
            }
        }

        public Vector3 destination => hasPath ? end : transform.position;
        public float remainingDistance => Vector3.Distance(transform.position, destination);

        public NavMeshPath path
        {
            set
            {
                end = value.end;
                hasPath = true;
            }
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            bool found = NavMesh.SamplePosition(targetPosition, out NavMeshHit hit, 2f, NavMesh.AllAreas);
            path.end = hit.position;
            path.status = found ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return found;
        }

        void Update()
        {
            if (!hasPath || isStopped) return;
            Vector3 toEnd = end - transform.position;
            // Moves at full speed from the first frame, without the acceleration and braking of
            // Unity's agent.
            float step = speed * Time.deltaTime;
            transform.position = toEnd.magnitude <= step ? end : transform.position + Vector3.Normalize(toEnd) * step;
        }
    }
}
