// Stand-in for the Unity engine: Camera (an orthographic camera at its transform over a full
// screen), Screen (1920x1080 px) and Display. Nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] bool m_Orthographic = true;
        [SerializeField] float m_OrthographicSize = 5f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => Engine.LiveObjects()
            .Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        /// <summary>Half the height of the view in world units.</summary>
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>Screen pixels (z = distance in front of the camera) to world, as an orthographic camera sees them.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2f * m_OrthographicSize / pixelHeight;
            var local = new Vector3((position.x - pixelWidth * 0.5f) * unitsPerPixel, (position.y - pixelHeight * 0.5f) * unitsPerPixel, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public sealed class Display
    {
        public static Display[] displays { get; } = { new Display() };
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
    }
}
