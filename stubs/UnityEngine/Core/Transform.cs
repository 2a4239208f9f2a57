// Stand-in for the Unity engine: Transform (hierarchy, local and world position, rotation, scale).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t._parent is not null) t = t._parent; return t; } }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        /// <summary>
        /// Iterates over a copy of the children, so reparenting or adding children inside a foreach
        /// does not change what gets visited. Unity's enumerator reads the live children by index
        /// as it goes, so there it does.
        /// </summary>
        public IEnumerator GetEnumerator() => new List<Transform>(_children).GetEnumerator();

        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in cur._children) if (c.gameObject.name == part) { next = c; break; }
                if (next is null) return null;
                cur = next;
            }
            return cur;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            var wasActive = gameObject.activeInHierarchy;
            var oldRootScene = root.gameObject._scene;
            if (_parent is not null) _parent._children.Remove(this);
            else if (oldRootScene is not null) oldRootScene.roots.Remove(gameObject);
            _parent = p;
            if (p is not null)
            {
                p._children.Add(this);
                gameObject._scene = null;
                gameObject._asset = p.gameObject._asset;
            }
            else
            {
                gameObject._scene = oldRootScene;
                oldRootScene?.roots.Add(gameObject);
            }
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p is null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy || oldRootScene != root.gameObject._scene) Engine.RefreshActivation(gameObject);
        }
        internal void SetParentInternal(Transform p)
        {
            _parent = p;
            p._children.Add(this);
            gameObject._scene = null;
            gameObject._asset = p.gameObject._asset;
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 position
        {
            get => _parent is null ? m_LocalPosition : _parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent is null ? m_LocalRotation : _parent.rotation * m_LocalRotation;
            set => m_LocalRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Multiplies the parent and local scales axis by axis and ignores rotation. Unity instead
        /// derives lossyScale from the world matrix, so under a rotated parent with non-uniform
        /// scale this value can differ. So can TransformPoint, InverseTransformPoint and SetParent,
        /// which are built on it.
        /// </summary>
        public Vector3 lossyScale => _parent is null ? m_LocalScale : Vector3.Scale(_parent.lossyScale, m_LocalScale);

        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }
    }

    /// <summary>The transform of UI objects; its UI members live beside the UI stand-in.</summary>
    public partial class RectTransform : Transform { }
}
