// Stand-in for the Unity engine: Renderer (material per renderer as Unity gives it),
// SpriteRenderer, LineRenderer, SortingGroup and the SpriteShape components. Values are kept;
// nothing is drawn.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        static Material _default;
        internal static Material DefaultMaterial => _default ??= new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };

        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_ForceRenderingOff;
        [SerializeField] Material m_Material = DefaultMaterial;
        [NonSerialized] Material _instance;   // the copy this renderer made of its material, if any

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool forceRenderingOff { get => m_ForceRenderingOff; set => m_ForceRenderingOff = value; }

        /// <summary>As in Unity: the first read gives this renderer its own copy of the material.</summary>
        public Material material
        {
            get
            {
                if (m_Material is null || ReferenceEquals(m_Material, _instance)) return m_Material;
                _instance = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                return m_Material = _instance;
            }
            set => m_Material = value;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] float m_StartWidth = 1f;
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        [SerializeField] int m_SortingOrder;
        [SerializeField] int m_SortingLayerID;
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteShapeRenderer : Renderer { }
    /// <summary>Holds the room's shape in Unity; the scripts only require it.</summary>
    public class SpriteShapeController : MonoBehaviour { }
}
