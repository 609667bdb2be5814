// Stand-in for the Unity engine's physics (UnityEngine.Collider, BoxCollider, CharacterController, Rigidbody,
// Physics), not the real engine: there is no physics engine. Rays and lines hit nothing, a character
// controller moves where it is told, and a trigger box reports the character controllers standing in it.
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>World-space box around the collider.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => Physics.WorldBox(transform, center, size);

        /// <summary>Whether a world point lies in the box, rotation and scale included.</summary>
        internal bool Holds(Vector3 point)
        {
            var p = transform.InverseTransformPoint(point) - center;
            return Mathf.Abs(p.x) <= size.x / 2 && Mathf.Abs(p.y) <= size.y / 2 && Mathf.Abs(p.z) <= size.z / 2;
        }
    }

    /// <summary>Moves its transform as told; isGrounded is whatever the host sets.</summary>
    public class CharacterController : Collider
    {
        public bool isGrounded { get; set; }
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center = Vector3.zero;
        public float stepOffset = 0.3f;

        public override Bounds bounds => Physics.WorldBox(transform, center, new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2));

        /// <summary>Nothing blocks the move.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            return CollisionFlags.None;
        }
    }

    public enum CollisionFlags
    {
        None = 0,
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        /// <summary>Nothing to hit: always false.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;

        /// <summary>The enabled colliders of active objects on the mask whose bounds reach into the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Object.AllLive.OfType<Collider>()
                .Where(c => c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0)
                .Where(c => !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                .Where(c => { var b = c.bounds; return (Vector3.Max(b.min, Vector3.Min(position, b.max)) - position).sqrMagnitude <= radius * radius; })
                .ToArray();
        }

        /// <summary>
        /// Called by the frame loop: each enabled trigger box on an active object sends OnTriggerStay to its
        /// MonoBehaviours for each enabled character controller whose position lies in the box.
        /// </summary>
        internal static void DispatchTriggers()
        {
            var live = Object.AllLive;
            var controllers = live.OfType<CharacterController>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();
            foreach (var box in live.OfType<BoxCollider>().Where(b => b.enabled && b.isTrigger && b.gameObject.activeInHierarchy).ToList())
                foreach (var cc in controllers)
                    if (box && cc && box.Holds(cc.transform.position))
                        foreach (var mb in box.GetComponents<MonoBehaviour>())
                            mb.SendMessageInternal("OnTriggerStay", cc);
        }

        /// <summary>The world-space box around a local box of a transform (its eight corners).</summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 min = Vector3.one * float.PositiveInfinity, max = Vector3.one * float.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                var corner = t.TransformPoint(center + Vector3.Scale(size / 2, new Vector3(i % 2 * 2 - 1, i / 2 % 2 * 2 - 1, i / 4 * 2 - 1)));
                min = Vector3.Min(min, corner);
                max = Vector3.Max(max, corner);
            }
            return new Bounds((min + max) / 2, max - min);
        }
    }
}
