// Replaces Mirror: NetworkIdentity (netId, the spawned table, the server/client/owner flags and
// scene objects, which stay disabled until the server spawns them).
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new();
        /// <summary>Identities created while a scene was built, in creation order.</summary>
        internal static readonly List<NetworkIdentity> sceneObjects = new();
        static ulong _nextSceneId = 1;

        public uint netId { get; internal set; }
        public ulong sceneId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public bool hasAuthority { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }

        NetworkBehaviour[] _behaviours;
        /// <summary>The NetworkBehaviours of this object and its children, in component order.</summary>
        internal NetworkBehaviour[] NetworkBehaviours => _behaviours ??= CollectBehaviours();

        internal NetworkBehaviour[] CollectBehaviours()
        {
            _behaviours = GetComponentsInChildren<NetworkBehaviour>(true);
            for (int i = 0; i < _behaviours.Length; i++) _behaviours[i].ComponentIndex = i;
            return _behaviours;
        }

        /// <summary>
        /// An identity placed in a scene (created while the scene is built, not on a prefab) becomes a
        /// scene object: Mirror's build step leaves those disabled until NetworkServer.SpawnObjects.
        /// </summary>
        internal override void OnAttached()
        {
            if (!Engine.IsBuildingScene || gameObject.transform.root.gameObject._asset) return;
            sceneId = _nextSceneId++;
            sceneObjects.Add(this);
            gameObject.SetActive(false);
        }

        /// <summary>Back to the unspawned state (scene objects after the server stops).</summary>
        internal void ResetState()
        {
            netId = 0;
            isServer = isClient = isLocalPlayer = hasAuthority = false;
            connectionToClient = null;
            foreach (var behaviour in NetworkBehaviours)
                if (behaviour != null) behaviour.networkSpawned = false;
        }

        void OnDestroy()
        {
            if (netId != 0 && spawned.TryGetValue(netId, out var entry) && ReferenceEquals(entry, this)) spawned.Remove(netId);
            connectionToClient?.owned.Remove(this);
            if (ReferenceEquals(NetworkClient.localPlayer, this)) NetworkClient.localPlayer = null;
        }

        internal static void ResetStatics()
        {
            spawned.Clear();
            sceneObjects.Clear();
            _nextSceneId = 1;
        }
    }
}
