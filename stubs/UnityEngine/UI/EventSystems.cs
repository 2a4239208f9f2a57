// Stand-in for the Unity engine: the event system's pointer queries. A graphic is under the pointer
// when it is a raycast target, active and enabled, under an enabled screen-space canvas (its rect
// in canvas units taken as screen pixels) and no parent CanvasGroup stops raycasts. World-space
// canvases are never hit. Topmost (last in hierarchy order) first.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        protected override void OnEnable() => current = this;
        protected override void OnDisable() { if (current == this) current = null; }

        /// <summary>True when the mouse is over a UI graphic.</summary>
        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = InputState.mousePosition }, results);
            return results.Count > 0;
        }

        internal void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var r in FindObjectsOfType<GraphicRaycaster>().Reverse())
                if (r.isActiveAndEnabled) r.Raycast(eventData, raycastResults);
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : EventSystems.UIBehaviour
    {
        public virtual void Raycast(EventSystems.PointerEventData eventData, List<EventSystems.RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled || canvas.renderMode == RenderMode.WorldSpace) return;
            foreach (var g in GetComponentsInChildren<Graphic>().Reverse())
                if (g.raycastTarget && g.isActiveAndEnabled && Reachable(g) && g.rectTransform.WorldRect.Contains(eventData.position))
                    resultAppendList.Add(new EventSystems.RaycastResult { gameObject = g.gameObject });
        }

        /// <summary>Every canvas up to this one enabled, and no CanvasGroup blocking raycasts.</summary>
        bool Reachable(Graphic g)
        {
            for (var t = g.transform; t is not null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.blocksRaycasts) return false;
                foreach (var c in t.GetComponents<Canvas>())
                    if (!c.enabled) return false;
                if (t == transform) break;
            }
            return true;
        }
    }
}
