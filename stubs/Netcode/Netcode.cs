// Stand-in for the networking library (Unity.Netcode), not the real library: one machine that is
// server, host and owner of everything; spawning only marks an object as spawned.
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>A behaviour on a networked object. The one machine owns everything.</summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner => true;
        public bool IsServer => true;
    }

    /// <summary>Marks a GameObject as networked. Spawn gives it an id.</summary>
    public sealed class NetworkObject : MonoBehaviour
    {
        static ulong lastId;

        public ulong NetworkObjectId { get; private set; }
        public bool IsSpawned { get; private set; }

        public void Spawn(bool destroyWithScene = false)
        {
            NetworkObjectId = ++lastId;
            IsSpawned = true;
        }
    }

    /// <summary>A reference to a NetworkObject; it resolves while the object lives.</summary>
    public struct NetworkObjectReference
    {
        readonly NetworkObject target;

        public NetworkObjectReference(NetworkObject networkObject) { target = networkObject; }

        public bool TryGet(out NetworkObject networkObject)
        {
            networkObject = target != null ? target : null;
            return networkObject != null;
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new(networkObject);
    }
}
