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
        public int GetSiblingIndex() => _parent is null ? 0 : _parent._children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (_parent is null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(Math.Clamp(index, 0, _parent._children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public bool IsChildOf(Transform p) { for (var t = this; t is not null; t = t._parent) if (t == p) return true; return false; }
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
        public void DetachChildren() { foreach (var c in _children.ToArray()) c.SetParent(null); }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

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
        public Vector3 lossyScale => _parent is null ? m_LocalScale : Vector3.Scale(_parent.lossyScale, m_LocalScale);

        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => rotation * Vector3.Scale(lossyScale, v);

        public void Translate(Vector3 translation) => position += rotation * translation;
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : rotation * translation;
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    }

    public enum Space { World, Self }

    /// <summary>The transform of UI objects; its UI members live beside the UI stand-in.</summary>
    public partial class RectTransform : Transform { }
}
