// Replaces Mirror: NetworkBehaviour (flags read through its NetworkIdentity, spawn callbacks, the
// SyncVar setter the scripts' Network<Field> properties call) and NetworkTransform.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public float syncInterval = 0.1f;

        NetworkIdentity _netIdentity;
        ulong _syncVarHookGuard;

        public NetworkIdentity netIdentity => _netIdentity != null ? _netIdentity : _netIdentity = GetComponentInParent<NetworkIdentity>(true);
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isClient => netIdentity != null && netIdentity.isClient;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool hasAuthority => netIdentity != null && netIdentity.hasAuthority;
        public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;
        /// <summary>True once the spawn has completed (after OnStartServer/OnStartClient/OnStartLocalPlayer).</summary>
        public bool networkSpawned { get; internal set; }
        protected ulong syncVarDirtyBits { get; private set; }
        internal int ComponentIndex;

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }

        /// <summary>
        /// The weaver's SyncVar setter: stores a changed value, marks it dirty and calls the hook
        /// (old, new), unless that hook is already running for this SyncVar. Hooks fire here on the
        /// server and host too, as Mirror calls them in host mode.
        /// </summary>
        protected void GeneratedSyncVarSetter<T>(T value, ref T field, ulong dirtyBit, Action<T, T> OnChanged)
        {
            if (EqualityComparer<T>.Default.Equals(value, field)) return;
            T oldValue = field;
            field = value;
            syncVarDirtyBits |= dirtyBit;
            if (OnChanged == null || (_syncVarHookGuard & dirtyBit) != 0) return;
            _syncVarHookGuard |= dirtyBit;
            try { OnChanged(oldValue, value); }
            finally { _syncVarHookGuard &= ~dirtyBit; }
        }

        public struct NetworkBehaviourSyncVar
        {
            public uint netId;
            public byte componentIndex;
            public NetworkBehaviourSyncVar(uint netId, int componentIndex)
            {
                this.netId = netId;
                this.componentIndex = (byte)componentIndex;
            }
        }
    }

    /// <summary>
    /// Syncs a transform in Mirror. Here the server's transform is the only one (remote clients get no
    /// objects), so a teleport just sets the position.
    /// </summary>
    public class NetworkTransform : NetworkBehaviour
    {
        public float localPositionSensitivity = 0.01f;

        public void ServerTeleport(Vector3 position) => transform.position = position;

        [Command]
        public void CmdServerTeleport(Vector3 position) => ServerTeleport(position);
    }
}
