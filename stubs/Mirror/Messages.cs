// Replaces Mirror: network messages (the ones Mirror itself sends, as the generated code names them),
// message ids and packing, and the handler table of NetworkServer and NetworkClient.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage { }

    public enum SceneOperation : byte { Normal, LoadAdditive, UnloadAdditive }

    public struct ReadyMessage : NetworkMessage { }
    public struct NotReadyMessage : NetworkMessage { }
    public struct AddPlayerMessage : NetworkMessage { }
    public struct SceneMessage : NetworkMessage
    {
        public string sceneName;
        public SceneOperation sceneOperation;
        public bool customHandling;
    }
    // The messages below replicate objects (spawns, Commands, RPCs, SyncVar deltas). They exist so the
    // generated code compiles; nothing sends them, as replication is the build-time weaver's work.
    public struct CommandMessage : NetworkMessage
    {
        public uint netId;
        public int componentIndex;
        public int functionHash;
        public ArraySegment<byte> payload;
    }
    public struct RpcMessage : NetworkMessage
    {
        public uint netId;
        public int componentIndex;
        public int functionHash;
        public ArraySegment<byte> payload;
    }
    public struct SpawnMessage : NetworkMessage
    {
        public uint netId;
        public bool isLocalPlayer;
        public bool isOwner;
        public ulong sceneId;
        public Guid assetId;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
        public ArraySegment<byte> payload;
    }
    public struct ObjectSpawnStartedMessage : NetworkMessage { }
    public struct ObjectSpawnFinishedMessage : NetworkMessage { }
    public struct ObjectDestroyMessage : NetworkMessage { public uint netId; }
    public struct ObjectHideMessage : NetworkMessage { public uint netId; }
    public struct UpdateVarsMessage : NetworkMessage
    {
        public uint netId;
        public ArraySegment<byte> payload;
    }
    public struct NetworkPingMessage : NetworkMessage { public double clientTime; }
    public struct NetworkPongMessage : NetworkMessage
    {
        public double clientTime;
        public double serverTime;
    }

    /// <summary>Message ids (a stable hash of the type's full name) and [id][payload] packing.</summary>
    internal static class MessagePacking
    {
        internal static ushort GetId<T>() => Id(typeof(T).FullName);

        internal static ushort Id(string name)
        {
            unchecked
            {
                int hash = 23;
                foreach (char c in name) hash = hash * 31 + c;
                return (ushort)hash;
            }
        }

        internal static ArraySegment<byte> Pack<T>(T message) where T : struct, NetworkMessage
        {
            var writer = new NetworkWriter();
            writer.WriteUInt16(GetId<T>());
            writer.Write(message);
            return writer.ToArraySegment();
        }
    }

    /// <summary>A registered handler: called with the message object (local connections) or read from bytes.</summary>
    internal sealed class MessageHandler
    {
        internal Action<NetworkConnection, object> invoke;
        internal Func<NetworkReader, object> read;

        internal static MessageHandler Create<T>(Action<NetworkConnection, T> handler) where T : struct, NetworkMessage
            => new MessageHandler { invoke = (conn, msg) => handler(conn, (T)msg), read = reader => reader.Read<T>() };

        /// <summary>Reads [id][payload] and calls the handler registered for the id.</summary>
        internal static void Dispatch(Dictionary<ushort, MessageHandler> handlers, NetworkConnection conn, ArraySegment<byte> data)
        {
            var reader = new NetworkReader(data);
            ushort id = reader.ReadUInt16();
            if (!handlers.TryGetValue(id, out var handler))
            {
                Debug.LogWarning($"Unknown message id: {id} for connection: {conn}. This can happen if no handler was registered for this message.");
                return;
            }
            object message;
            try { message = handler.read(reader); }
            catch (Exception e)
            {
                Debug.LogError($"Closed connection: {conn}. This can happen if the other side accidentally (or an attacker intentionally) sent invalid data. Reason: {e.Message}");
                conn.Disconnect();
                return;
            }
            handler.invoke(conn, message);
        }
    }
}
