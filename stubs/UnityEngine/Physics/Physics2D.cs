// Stand-in for the Unity engine: 2D physics worlds (the default one and a scene's own), the physics
// step with its trigger and collision messages, queries (Raycast, OverlapCircle) and layers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        // Unity's built-in layers, then the game's user layers from 6 up.
        static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI",
            "Synched", "Desynched", "Player_Synched", "Player_Desynched", "SynchedProjectile", "DesynchedProjectile",
            "Pickup", "NoCollision", "IgnoreProjectile",
        };

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] ?? "" : "";
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        internal bool useLayerMask;
        public LayerMask layerMask;
        public void SetLayerMask(LayerMask layerMask) { this.layerMask = layerMask; useLayerMask = true; }
    }

    public struct RaycastHit2D
    {
        internal Collider2D _collider;
        internal Vector2 _point;
        internal float _distance;
        public Collider2D collider => _collider;
        public Rigidbody2D rigidbody => _collider != null ? _collider.Body : null;
        public Vector2 point => _point;
        public static implicit operator bool(RaycastHit2D hit) => hit._collider != null;
    }

    /// <summary>Queries on the default world: every loaded scene without its own physics, and DontDestroyOnLoad.</summary>
    public static class Physics2D
    {
        /// <summary>The project's layer collision matrix: pairs of layers whose colliders never meet.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) World2D.ignored.Add((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));
            else World2D.ignored.Remove((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));
        }

        /// <summary>
        /// Trigger colliders are always hit here. Unity leaves them out when
        /// Physics2D.queriesHitTriggers is false, though that setting is true by default.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = World2D.DefaultRaycastLayers)
            => World2D.Raycast(null, origin, direction, distance, layerMask).FirstOrDefault();
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = World2D.DefaultRaycastLayers)
            => World2D.Fill(World2D.Raycast(null, origin, direction, distance, layerMask), results);
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
            => World2D.Fill(World2D.OverlapCircle(null, point, radius, contactFilter), results);
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(World2D.OverlapCircle(null, point, radius, contactFilter));
            return results.Count;
        }
    }

    /// <summary>A 2D physics world: a scene created with LocalPhysicsMode.Physics2D, else the default world.</summary>
    public struct PhysicsScene2D
    {
        internal readonly SceneRecord _local;
        internal PhysicsScene2D(SceneRecord local) { _local = local; }

        /// <summary>
        /// Triggers are always included here (useTriggers is fixed to true). Unity takes this from
        /// Physics2D.queriesHitTriggers, which is true by default.
        /// </summary>
        public int OverlapCircle(Vector2 point, float radius, Collider2D[] results, int layerMask = World2D.DefaultRaycastLayers)
            => World2D.Fill(World2D.OverlapCircle(_local, point, radius, new ContactFilter2D { useTriggers = true, useLayerMask = true, layerMask = layerMask }), results);
    }

    public static class PhysicsSceneExtensions2D
    {
        public static PhysicsScene2D GetPhysicsScene2D(this Scene scene) => new PhysicsScene2D(scene.record is { localPhysics: true } r ? r : null);
    }

    /// <summary>The physics step and queries over a world (null: the default world).</summary>
    internal static class World2D
    {
        internal const int DefaultRaycastLayers = ~(1 << 2);

        sealed class Contact { public Collider2D a, b; public bool trigger; public SceneRecord world; }
        readonly struct Entry
        {
            public readonly Collider2D c; public readonly Rigidbody2D body; public readonly Shape2D shape;
            public Entry(Collider2D c, Rigidbody2D body) { this.c = c; this.body = body; shape = c.WorldShape(); }
        }
        static readonly Dictionary<(int, int), Contact> _contacts = new();

        internal static readonly HashSet<(int, int)> ignored = new();
        internal static void Reset() { _contacts.Clear(); ignored.Clear(); }

        static List<GameObject> Objects(SceneRecord local)
        {
            Engine.EnsureInit();
            var scenes = local != null ? new List<SceneRecord> { local } : Engine.scenes.Where(s => !s.localPhysics).Append(Engine.DontDestroyScene).ToList();
            var list = new List<GameObject>();
            foreach (var s in scenes)
                if (s.loaded)
                    foreach (var r in s.roots.ToList()) Collect(r, list);
            return list;
        }
        static void Collect(GameObject go, List<GameObject> list)
        {
            if (go._destroyed || go._asset || !go.activeSelf) return;
            list.Add(go);
            foreach (var c in go.transform._children) Collect(c.gameObject, list);
        }

        static List<Entry> Entries(List<GameObject> objects)
        {
            var list = new List<Entry>();
            foreach (var go in objects)
            foreach (var c in go.GetComponents<Collider2D>())
            {
                if (!c.enabled) continue;
                var body = c.Body;
                if (body != null && !body.simulated) continue;
                list.Add(new Entry(c, body));
            }
            return list;
        }

        static bool InMask(GameObject go, int mask) => (mask & (1 << go.layer)) != 0;

        internal static int Fill<T>(IEnumerable<T> items, T[] results)
        {
            int n = 0;
            foreach (var item in items)
            {
                if (n >= results.Length) break;
                results[n++] = item;
            }
            return n;
        }

        internal static List<RaycastHit2D> Raycast(SceneRecord local, Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var e in Entries(Objects(local)))
            {
                if (!InMask(e.c.gameObject, layerMask)) continue;
                float t = e.shape.Raycast(origin, dir);
                if (t >= 0f && t <= distance) hits.Add(new RaycastHit2D { _collider = e.c, _point = origin + dir * t, _distance = t });
            }
            return hits.OrderBy(h => h._distance).ToList();
        }

        internal static List<Collider2D> OverlapCircle(SceneRecord local, Vector2 point, float radius, ContactFilter2D filter)
        {
            var circle = Shape2D.Circle(point, radius);
            var found = new List<Collider2D>();
            foreach (var e in Entries(Objects(local)))
            {
                if (filter.useLayerMask && !InMask(e.c.gameObject, filter.layerMask)) continue;
                if (!filter.useTriggers && e.c.isTrigger) continue;
                if (e.shape.Overlaps(circle)) found.Add(e.c);
            }
            return found;
        }

        internal static void Step(SceneRecord local, float dt)
        {
            var objects = Objects(local);
            foreach (var go in objects)
            foreach (var rb in go.GetComponents<Rigidbody2D>())
                if (rb.simulated) rb.Step(dt);

            var entries = Entries(objects);
            var current = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < entries.Count; i++)
            for (int j = i + 1; j < entries.Count; j++)
            {
                Entry a = entries[i], b = entries[j];
                if (a.body is null && b.body is null || ReferenceEquals(a.body, b.body)) continue;
                bool trigger = a.c.isTrigger || b.c.isTrigger;
                if (!trigger && a.body?.BodyType != RigidbodyType2D.Dynamic && b.body?.BodyType != RigidbodyType2D.Dynamic) continue;
                int la = a.c.gameObject.layer, lb = b.c.gameObject.layer;
                if (ignored.Contains((Math.Min(la, lb), Math.Max(la, lb))) || !a.shape.Overlaps(b.shape)) continue;
                int ia = a.c.GetInstanceID(), ib = b.c.GetInstanceID();
                current[ia < ib ? (ia, ib) : (ib, ia)] = new Contact { a = a.c, b = b.c, trigger = trigger, world = local };
            }

            foreach (var (key, old) in _contacts.Where(kv => ReferenceEquals(kv.Value.world, local)).ToList())
            {
                if (current.TryGetValue(key, out var now) && now.trigger == old.trigger) continue;
                _contacts.Remove(key);
                Send(old, "Exit");
            }
            foreach (var (key, now) in current)
            {
                bool stay = _contacts.ContainsKey(key);
                _contacts[key] = now;
                Send(now, stay ? "Stay" : "Enter");
            }
        }

        static void Send(Contact c, string phase)
        {
            if (c.trigger)
            {
                Deliver(c.a, "OnTrigger" + phase + "2D", c.b);
                Deliver(c.b, "OnTrigger" + phase + "2D", c.a);
            }
            else
            {
                Deliver(c.a, "OnCollision" + phase + "2D", new Collision2D { _collider = c.b });
                Deliver(c.b, "OnCollision" + phase + "2D", new Collision2D { _collider = c.a });
            }
        }

        /// <summary>To every MonoBehaviour on the collider's object and on the object of its Rigidbody2D.</summary>
        static void Deliver(Collider2D self, string message, object arg)
        {
            var go = self.gameObject;
            if (go is null || go._destroyed) return;
            if (go.activeInHierarchy) Engine.SendMessage(go, message, arg);
            var body = self.Body;
            if (body != null && body.gameObject != go && body.gameObject.activeInHierarchy) Engine.SendMessage(body.gameObject, message, arg);
        }
    }

    internal static partial class Engine
    {
        static partial void PhysicsStep() => World2D.Step(null, Time.fixedDeltaTime);
        static partial void ResetPhysics() => World2D.Reset();
    }
}
