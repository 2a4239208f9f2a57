// Stand-in for the Unity engine: CanvasScaler, which sets its canvas's scaleFactor on enable and
// every frame, from a constant or from the screen size against a reference resolution.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        [SerializeField] protected ScaleMode m_UiScaleMode;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] protected float m_MatchWidthOrHeight;

        Canvas m_Canvas;

        protected override void OnEnable()
        {
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        protected virtual void Update() => Handle();

        protected virtual void Handle()
        {
            // Unity skips canvases that are not root and handles world-space canvases separately.
            // This stub scales any canvas it finds in the same way.
            if (m_Canvas == null) return;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize) HandleScaleWithScreenSize();
            else HandleConstantPixelSize();
        }

        protected virtual void HandleConstantPixelSize()
        {
            SetScaleFactor(m_ScaleFactor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        protected virtual void HandleScaleWithScreenSize()
        {
            float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
            SetScaleFactor(m_ScreenMatchMode switch
            {
                ScreenMatchMode.Expand => Mathf.Min(w, h),
                ScreenMatchMode.Shrink => Mathf.Max(w, h),
                _ => Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), m_MatchWidthOrHeight)),
            });
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        protected void SetScaleFactor(float scaleFactor) => m_Canvas.scaleFactor = scaleFactor;
        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit) => m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit;
    }
}
