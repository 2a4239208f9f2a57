// Stand-in for the Unity engine: the UI members of RectTransform. Anchors are taken as one point
// at the parent's origin, so anchoredPosition is the local position and the size is sizeDelta.
using System;

namespace UnityEngine
{
    public partial class RectTransform
    {
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);

        /// <summary>The rectangle in world space (axis-aligned, rotation ignored).</summary>
        internal Rect WorldRect
        {
            get
            {
                Vector3 a = TransformPoint(new Vector3(rect.xMin, rect.yMin)), b = TransformPoint(new Vector3(rect.xMax, rect.yMax));
                return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
            }
        }
    }
}
