// Stand-in for the Unity engine's navigation (UnityEngine.AI.NavMeshAgent, NavMesh, NavMeshPath, and the
// navigation package's Unity.AI.Navigation.NavMeshSurface), not the real engine: there is no path finder.
// Every point is on the mesh, a path is a straight line, and an agent walks straight to its destination.
namespace UnityEngine.AI
{
    /// <summary>Walks its transform straight to the destination at its speed, each frame.</summary>
    public class NavMeshAgent : Behaviour
    {
        private Vector3 target;
        private bool hasPath;

        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float acceleration = 8f;
        public float radius = 0.5f;
        public float height = 2f;
        public float stoppingDistance;
        public Vector3 velocity;

        public bool isOnNavMesh => enabled;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;

        public Vector3 destination { get => target; set => SetDestination(value); }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasPath = true;
            return true;
        }

        /// <summary>Steps toward the destination, stopping at stoppingDistance from it, and faces the way it goes.</summary>
        internal override void EngineTick(float dt)
        {
            velocity = Vector3.zero;
            if (!enabled || !hasPath || dt <= 0f) return;
            var to = target - transform.position;
            float step = Mathf.Min(speed * dt, to.magnitude - stoppingDistance);
            if (step <= 0f) return;
            var dir = to.normalized;
            transform.position += dir * step;
            velocity = dir * (step / dt);
            var flat = new Vector3(dir.x, 0f, dir.z);
            if (flat.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }

    public static class NavMesh
    {
        /// <summary>Every point is on the mesh: the hit is the source itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        /// <summary>The path is the straight line from source to target.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathInvalid = 2,
    }

    public enum NavMeshCollectGeometry
    {
        RenderMeshes = 0,
    }

    /// <summary>What BuildNavMesh leaves on a surface; it holds nothing here.</summary>
    public class NavMeshData : Object
    {
    }
}

namespace Unity.AI.Navigation
{
    using UnityEngine;
    using UnityEngine.AI;

    public enum CollectObjects
    {
        All = 0,
    }

    /// <summary>Keeps its bake settings; BuildNavMesh only leaves a NavMeshData, since every point is walkable.</summary>
    public class NavMeshSurface : MonoBehaviour
    {
        public CollectObjects collectObjects = CollectObjects.All;
        public NavMeshCollectGeometry useGeometry = NavMeshCollectGeometry.RenderMeshes;
        public LayerMask layerMask = ~0;
        public int agentTypeID;
        public int defaultArea;
        public Vector3 size = new Vector3(10f, 10f, 10f);
        public Vector3 center = new Vector3(0f, 2f, 0f);
        public bool overrideVoxelSize;
        public float voxelSize = 0.1666667f;
        public bool overrideTileSize;
        public int tileSize = 256;
        public NavMeshData navMeshData;

        public void BuildNavMesh() => navMeshData = new NavMeshData { name = name };
    }
}
