// Replaces Mirror: the attributes the scripts put on their members, and SyncList/SyncDictionary.
// With no weaver, these are plain markers: in host mode a [Command], [ClientRpc] or [TargetRpc]
// method runs as a plain call in this process, and [Server]/[Client] add no checks. Sending them to
// a remote peer (and SyncVar/SyncList deltas) is the weaver's work and is not rebuilt.
using System;
using System.Collections.Generic;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncVarAttribute : Attribute { public string hook; }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute { public bool requiresAuthority = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute { public bool includeOwner = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerCallbackAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientAttribute : Attribute { }

    /// <summary>A list synced from server to clients; here a plain list (no remote clients receive objects).</summary>
    public class SyncList<T> : List<T> { }

    /// <summary>A dictionary synced from server to clients; here a plain dictionary.</summary>
    public class SyncDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}
