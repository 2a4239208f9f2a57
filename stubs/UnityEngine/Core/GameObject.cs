// Stand-in for the Unity engine: GameObject (components, activation, tags, layers, scene).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new();
        [NonSerialized] internal SceneRecord _scene;   // set on roots only; null for assets
        [NonSerialized] internal bool _asset;
        bool _activeSelf = true;

        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool rect, bool register = true)
        {
            this.name = name;
            var tr = rect ? new RectTransform() : new Transform();
            Attach(tr);
            if (register) Engine.PlaceNew(this);
        }

        internal void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
        }

        internal override bool IsAlive => !_destroyed;

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any string is taken as a tag here, whereas Unity refuses a tag that is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer here, whereas Unity allows only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => new Scene(transform.root.gameObject._scene);
        internal bool IsLive => transform.root.gameObject._scene is { loaded: true } && !_asset;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.RefreshActivation(this);
        }

        internal void SetActiveSilently(bool value) => _activeSelf = value;
        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) return MakeRect();
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            c.OnAttached();
            Engine.RefreshActivation(this, c);
            return c;
        }

        RectTransform MakeRect()
        {
            if (transform is RectTransform r) return r;
            var old = transform;
            r = new RectTransform { _gameObject = this, _parent = old._parent, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            r._children.AddRange(old._children);
            foreach (var c in r._children) c._parent = r;
            if (old._parent is not null) old._parent._children[old._parent._children.IndexOf(old)] = r;
            _components[0] = r;
            old._destroyed = true;
            return r;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectChildren(this, includeInactive, list);
            return list.ToArray();
        }
        static void CollectChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform._children) CollectChildren(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t is not null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        /// <summary>
        /// Only an object whose whole name matches is found here, whereas Unity also takes a name
        /// with slashes as a path and searches down the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.LiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
    }
}
