/*
 * Scales a LineRenderer's texture by the line's start width so it keeps its proportions, applied
 * at wake and from the context menu.
 */
using UnityEngine;

namespace Desynched.Effects
{
    public class PathLineRenderer : MonoBehaviour
    {
        private LineRenderer _lineRenderer;
        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            AdjustTexture();
        }

        /// <summary>
        /// Keep the texture from stretching at different widths.
        /// </summary>
        [ContextMenu("ADJUST_TEXTURE")]
        public void AdjustTexture()
        {
            float width = _lineRenderer.startWidth;
            _lineRenderer.material.mainTextureScale = new Vector2(1 / width, 1);
        }
    }
}
