// Replaces Mirror: NetworkServer (connections, ready state, spawning with netIds and the spawn
// callbacks, destroying, messages to clients).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active { get; private set; }
        public static NetworkConnectionToClient localConnection { get; private set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new();
        internal static readonly Dictionary<ushort, MessageHandler> handlers = new();
        internal static Action<NetworkConnection> OnConnectedEvent, OnDisconnectedEvent;
        static uint _nextNetId = 1;

        public static void Listen()
        {
            active = true;
            var transport = Transport.activeTransport;
            if (transport == null) { Debug.LogError("NetworkServer.Listen: no Transport.activeTransport; only the host's local client can connect."); return; }
            transport.OnServerConnected = OnTransportConnected;
            transport.OnServerDataReceived = OnTransportData;
            transport.OnServerDisconnected = OnTransportDisconnected;
            transport.ServerStart();
        }

        /// <summary>Stops listening, closes every connection and unspawns: scene objects are reset and disabled, others destroyed.</summary>
        public static void Shutdown()
        {
            if (!active) return;
            foreach (var conn in connections.Values.ToList()) conn.Disconnect();
            Transport.activeTransport?.ServerStop();
            CleanupSpawned();
            connections.Clear();
            localConnection = null;
            active = false;
            // Unlike Mirror's Shutdown, which also clears the message handlers and the connect and
            // disconnect events, this stub keeps them; ListenServer assigns them again on the next
            // start.
            _nextNetId = 1;
        }

        static void CleanupSpawned()
        {
            foreach (var identity in NetworkIdentity.spawned.Values.ToList())
            {
                if (identity == null) continue;
                if (identity.sceneId != 0)
                {
                    identity.ResetState();
                    identity.gameObject.SetActive(false);
                }
                else UnityEngine.Object.Destroy(identity.gameObject);
            }
            NetworkIdentity.spawned.Clear();
        }

        internal static void RegisterHandler<T>(Action<NetworkConnection, T> handler) where T : struct, NetworkMessage
            => handlers[MessagePacking.GetId<T>()] = MessageHandler.Create(handler);

        #region connections

        internal static void AddLocalConnection()
        {
            localConnection = new NetworkConnectionToClient(0, isLocal: true);
            OnConnected(localConnection);
        }

        static void OnConnected(NetworkConnectionToClient conn)
        {
            connections[conn.connectionId] = conn;
            OnConnectedEvent?.Invoke(conn);
        }

        static void OnTransportConnected(int connectionId) => OnConnected(new NetworkConnectionToClient(connectionId, isLocal: false));

        static void OnTransportData(int connectionId, ArraySegment<byte> data)
        {
            if (connections.TryGetValue(connectionId, out var conn)) MessageHandler.Dispatch(handlers, conn, data);
        }

        static void OnTransportDisconnected(int connectionId)
        {
            if (!connections.TryGetValue(connectionId, out var conn)) return;
            connections.Remove(connectionId);
            if (OnDisconnectedEvent != null) OnDisconnectedEvent(conn);
            else DestroyPlayerForConnection(conn);
        }

        /// <summary>Destroys the connection's player object and every object spawned with it as owner.</summary>
        internal static void DestroyPlayerForConnection(NetworkConnection conn)
        {
            if (conn is NetworkConnectionToClient toClient)
                foreach (var identity in toClient.owned.ToList())
                    if (identity != null) Destroy(identity.gameObject);
            if (conn.identity != null) Destroy(conn.identity.gameObject);
            conn.identity = null;
        }

        #endregion

        #region ready and messages

        /// <summary>
        /// This stub only sets the flag. Mirror's SetClientReady also sends the connection spawn
        /// messages for the objects it observes once it has a player.
        /// </summary>
        public static void SetClientReady(NetworkConnection conn) => conn.isReady = true;

        public static void SetAllClientsNotReady()
        {
            foreach (var conn in connections.Values.ToList())
            {
                conn.isReady = false;
                conn.Send(new NotReadyMessage());
            }
        }

        public static void SendToAll<T>(T message) where T : struct, NetworkMessage
        {
            if (!active) { Debug.LogWarning("Can not send using NetworkServer.SendToAll<T>(T msg) because NetworkServer is not active"); return; }
            foreach (var conn in connections.Values.ToList()) conn.Send(message);
        }

        #endregion

        #region spawning

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player)
        {
            if (!player.TryGetComponent(out NetworkIdentity identity))
            {
                Debug.LogWarning($"AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to {player}");
                return false;
            }
            if (conn.identity != null)
            {
                Debug.Log("AddPlayer: player object already exists");
                return false;
            }
            conn.identity = identity;
            if (conn.isLocal && NetworkClient.connection != null)
            {
                NetworkClient.connection.identity = identity;
                NetworkClient.localPlayer = identity;
            }
            SetClientReady(conn);
            Spawn(player, conn);
            return true;
        }

        /// <summary>
        /// Gives the object a netId and runs OnStartServer, then in host mode OnStartClient and, for the
        /// local player, OnStartLocalPlayer, on each of its NetworkBehaviours; then marks them spawned.
        /// </summary>
        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            if (!active)
            {
                Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            if (!obj.TryGetComponent(out NetworkIdentity identity))
            {
                Debug.LogError($"SpawnObject {obj} has no NetworkIdentity. Please add a NetworkIdentity to {obj}");
                return;
            }
            if (identity.netId != 0 && NetworkIdentity.spawned.ContainsKey(identity.netId))
            {
                Debug.LogWarning($"{identity} with netId={identity.netId} was already spawned.");
                return;
            }

            var owner = ownerConnection as NetworkConnectionToClient;
            owner?.owned.Add(identity);
            identity.connectionToClient = owner;
            identity.netId = _nextNetId++;
            NetworkIdentity.spawned[identity.netId] = identity;
            identity.isServer = true;
            bool host = NetworkClient.isHostClient;
            identity.hasAuthority = host && owner != null && owner.isLocal;
            identity.isLocalPlayer = host && ReferenceEquals(NetworkClient.localPlayer, identity);

            var behaviours = identity.CollectBehaviours();
            foreach (var behaviour in behaviours) Call(behaviour, b => b.OnStartServer());
            if (!host)
            {
                foreach (var behaviour in behaviours) behaviour.networkSpawned = true;
                return;
            }
            // The host's own client gets the spawn as a message, handled in its next update.
            NetworkClient.hostMessages.Enqueue(() =>
            {
                if (identity == null) return;
                identity.isClient = true;
                foreach (var behaviour in behaviours) Call(behaviour, b => b.OnStartClient());
                if (identity.isLocalPlayer)
                    foreach (var behaviour in behaviours) Call(behaviour, b => b.OnStartLocalPlayer());
                foreach (var behaviour in behaviours) behaviour.networkSpawned = true;
            });
        }

        static void Call(NetworkBehaviour behaviour, Action<NetworkBehaviour> callback)
        {
            try { callback(behaviour); }
            catch (Exception e) { Debug.LogException(e, behaviour); }
        }

        /// <summary>Unspawns the object and destroys it.</summary>
        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            if (!obj.TryGetComponent(out NetworkIdentity identity))
            {
                Debug.LogWarning($"NetworkServer.Destroy: GameObject {obj} doesn't have NetworkIdentity.");
                return;
            }
            if (identity.netId != 0 && NetworkIdentity.spawned.TryGetValue(identity.netId, out var entry) && ReferenceEquals(entry, identity))
                NetworkIdentity.spawned.Remove(identity.netId);
            identity.connectionToClient?.owned.Remove(identity);
            // This stub runs no OnStopServer or OnStopClient callbacks and sends no destroy
            // message; Mirror's Destroy calls the components' OnStopServer, and OnStopClient in
            // host mode, before the object is destroyed.
            UnityEngine.Object.Destroy(obj);
        }

        /// <summary>Enables every scene object of the loaded scenes that isn't spawned yet, then spawns each (server-owned).</summary>
        public static bool SpawnObjects()
        {
            if (!active) return false;
            NetworkIdentity.sceneObjects.RemoveAll(identity => identity == null);
            var pending = NetworkIdentity.sceneObjects
                .Where(identity => identity.netId == 0 && identity.gameObject.scene.isLoaded && !identity.gameObject._asset)
                .ToList();
            foreach (var identity in pending) identity.gameObject.SetActive(true);
            foreach (var identity in pending)
            {
                var parent = identity.transform.parent;
                if (identity != null && (parent == null || parent.gameObject.activeInHierarchy)) Spawn(identity.gameObject);
            }
            return true;
        }

        #endregion

        internal static void ResetStatics()
        {
            active = false;
            localConnection = null;
            connections.Clear();
            handlers.Clear();
            OnConnectedEvent = OnDisconnectedEvent = null;
            _nextNetId = 1;
        }
    }
}
