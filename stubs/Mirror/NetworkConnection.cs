// Replaces Mirror: connections. The host's local client and the server talk through a pair of
// local connections that deliver each message at once; remote peers go through the transport.
using System;
using System.Collections.Generic;

namespace Mirror
{
    /// <summary>
    /// Send hands a message on a local connection to the other side's handler, found by the id of
    /// its type's full name, without packing it, and drops it silently if no handler is registered;
    /// other connections pack it and pass it to the active transport, and nothing is sent when no
    /// transport is set.
    /// </summary>
    public abstract class NetworkConnection
    {
        public readonly int connectionId;
        public bool isReady;
        public NetworkIdentity identity { get; internal set; }
        internal readonly bool isLocal;

        internal NetworkConnection(int connectionId, bool isLocal)
        {
            this.connectionId = connectionId;
            this.isLocal = isLocal;
        }

        public void Send<T>(T message) where T : struct, NetworkMessage
        {
            if (isLocal) DeliverLocal(message);
            else SendBytes(MessagePacking.Pack(message));
        }

        internal abstract void DeliverLocal(object message);
        internal abstract void SendBytes(ArraySegment<byte> data);
        public abstract void Disconnect();

        internal static void Invoke(Dictionary<ushort, MessageHandler> handlers, NetworkConnection conn, object message)
        {
            if (handlers.TryGetValue(MessagePacking.Id(message.GetType().FullName), out var handler)) handler.invoke(conn, message);
        }

        public override string ToString() => $"connection({connectionId})";
    }

    /// <summary>The server's side of a client's connection.</summary>
    public class NetworkConnectionToClient : NetworkConnection
    {
        /// <summary>Objects spawned with this connection as owner (destroyed with its player).</summary>
        internal readonly HashSet<NetworkIdentity> owned = new();

        internal NetworkConnectionToClient(int connectionId, bool isLocal) : base(connectionId, isLocal) { }

        internal override void DeliverLocal(object message)
        {
            if (NetworkClient.connection != null) Invoke(NetworkClient.handlers, NetworkClient.connection, message);
        }
        internal override void SendBytes(ArraySegment<byte> data) => Transport.activeTransport?.ServerSend(connectionId, data);

        public override void Disconnect()
        {
            isReady = false;
            if (!isLocal) Transport.activeTransport?.ServerDisconnect(connectionId);
        }
    }

    /// <summary>The client's connection to the server.</summary>
    public class NetworkConnectionToServer : NetworkConnection
    {
        internal NetworkConnectionToServer(bool isLocal) : base(0, isLocal) { }

        internal override void DeliverLocal(object message)
        {
            if (NetworkServer.localConnection != null) Invoke(NetworkServer.handlers, NetworkServer.localConnection, message);
        }
        internal override void SendBytes(ArraySegment<byte> data) => Transport.activeTransport?.ClientSend(data);

        public override void Disconnect()
        {
            isReady = false;
            NetworkClient.Disconnect();
        }
    }
}
