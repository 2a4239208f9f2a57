// Replaces Mirror: NetworkClient (the host's local client or a remote one over the transport; ready
// state, AddPlayer, messages to the server and handlers for messages from it).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public static class NetworkClient
    {
        enum State { Disconnected, Connecting, Connected }
        static State _state;

        public static bool active => _state != State.Disconnected;
        public static bool isConnected => _state == State.Connected;
        public static bool ready { get; internal set; }
        public static NetworkConnection connection { get; private set; }
        internal static bool isHostClient;
        internal static NetworkIdentity localPlayer;
        internal static readonly Dictionary<ushort, MessageHandler> handlers = new();
        internal static Action<NetworkConnection> OnConnectedEvent, OnDisconnectedEvent;
        /// <summary>What the host's server sent its own client (spawns), handled in the client's update.</summary>
        internal static readonly Queue<Action> hostMessages = new();

        internal static void Update()
        {
            while (hostMessages.Count > 0) hostMessages.Dequeue()();
        }

        /// <summary>Starts connecting to a server through the transport; the result arrives as a connect or disconnect.</summary>
        internal static void Connect(Action<Transport> connect)
        {
            var transport = Transport.activeTransport;
            if (transport == null) { Debug.LogError("NetworkClient.Connect: no Transport.activeTransport."); return; }
            transport.OnClientConnected = OnTransportConnected;
            transport.OnClientDataReceived = OnTransportData;
            transport.OnClientDisconnected = OnTransportDisconnected;
            connection = new NetworkConnectionToServer(isLocal: false);
            _state = State.Connecting;
            connect(transport);
        }

        /// <summary>The host's client: active at once, connected by ConnectLocalServer.</summary>
        internal static void ConnectHost()
        {
            isHostClient = true;
            connection = new NetworkConnectionToServer(isLocal: true);
            _state = State.Connecting;
        }

        internal static void ConnectLocalServer()
        {
            NetworkServer.AddLocalConnection();
            OnTransportConnected();
        }

        static void OnTransportConnected()
        {
            if (_state != State.Connecting) return;
            _state = State.Connected;
            OnConnectedEvent?.Invoke(connection);
        }

        static void OnTransportData(ArraySegment<byte> data)
        {
            if (connection != null) MessageHandler.Dispatch(handlers, connection, data);
        }

        static void OnTransportDisconnected()
        {
            if (_state == State.Disconnected) return;
            _state = State.Disconnected;
            ready = false;
            OnDisconnectedEvent?.Invoke(connection);
        }

        public static bool Ready()
        {
            if (ready) { Debug.LogError("A connection has already been set as ready. There can only be one."); return false; }
            if (connection == null) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
            ready = true;
            connection.isReady = true;
            connection.Send(new ReadyMessage());
            return true;
        }

        public static bool AddPlayer()
        {
            if (connection == null) { Debug.LogError("AddPlayer requires a valid NetworkClient.connection."); return false; }
            if (!ready) { Debug.LogError("AddPlayer requires a ready NetworkClient."); return false; }
            if (connection.identity != null) { Debug.LogError("NetworkClient.AddPlayer: a PlayerController was already added. Did you call AddPlayer twice?"); return false; }
            connection.Send(new AddPlayerMessage());
            return true;
        }

        /// <summary>
        /// The requireAuthentication argument is ignored in this stub, so the handler runs for any
        /// connection; in Mirror, a message whose handler requires authentication closes a
        /// connection that has not authenticated yet.
        /// </summary>
        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
            => handlers[MessagePacking.GetId<T>()] = MessageHandler.Create<T>((_, message) => handler(message));

        internal static void RegisterHandler<T>(Action<NetworkConnection, T> handler) where T : struct, NetworkMessage
            => handlers[MessagePacking.GetId<T>()] = MessageHandler.Create(handler);

        /// <summary>Closes the connection without the disconnect callbacks (a stop asked for by this side).</summary>
        internal static void Disconnect()
        {
            if (_state == State.Disconnected) return;
            _state = State.Disconnected;
            ready = false;
            if (connection != null && !connection.isLocal) Transport.activeTransport?.ClientDisconnect();
        }

        /// <summary>Back to no client. Handlers the scripts registered are kept for the next session.</summary>
        internal static void Shutdown()
        {
            Disconnect();
            connection = null;
            localPlayer = null;
            isHostClient = false;
            hostMessages.Clear();
            OnConnectedEvent = OnDisconnectedEvent = null;
        }

        internal static void ResetStatics()
        {
            _state = State.Disconnected;
            ready = isHostClient = false;
            connection = null;
            localPlayer = null;
            OnConnectedEvent = OnDisconnectedEvent = null;
            hostMessages.Clear();
            handlers.Clear();
        }
    }
}
