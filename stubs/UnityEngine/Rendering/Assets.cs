// Stand-in for the Unity engine: Shader, Material (property values kept by property id), and
// Texture, Texture2D and Sprite as blank placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new();

        Shader() { }

        /// <summary>A stable id per property name.</summary>
        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out var id)) _ids[name] = id = _ids.Count + 1;
            return id;
        }
        /// <summary>Every name finds a (placeholder) shader of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        [Serializable] struct FloatProperty { public int id; public float value; }
        [Serializable] struct VectorProperty { public int id; public Vector4 value; }

        [SerializeField] Shader m_Shader;
        [SerializeField] List<FloatProperty> m_Floats = new();
        [SerializeField] List<VectorProperty> m_Vectors = new();
        [SerializeField] Vector2 m_MainTextureScale = Vector2.one;

        Material() { }
        public Material(Shader shader) { m_Shader = shader; name = shader ? shader.name : ""; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_Floats = new List<FloatProperty>(source.m_Floats);
            m_Vectors = new List<VectorProperty>(source.m_Vectors);
            m_MainTextureScale = source.m_MainTextureScale;
            name = source.name;
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public Vector2 mainTextureScale { get => m_MainTextureScale; set => m_MainTextureScale = value; }

        public void SetFloat(int nameID, float value)
        {
            int i = m_Floats.FindIndex(p => p.id == nameID);
            if (i < 0) m_Floats.Add(new FloatProperty { id = nameID, value = value });
            else m_Floats[i] = new FloatProperty { id = nameID, value = value };
        }
        public float GetFloat(int nameID) => m_Floats.Find(p => p.id == nameID).value;
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetVector(int nameID, Vector4 value)
        {
            int i = m_Vectors.FindIndex(p => p.id == nameID);
            if (i < 0) m_Vectors.Add(new VectorProperty { id = nameID, value = value });
            else m_Vectors[i] = new VectorProperty { id = nameID, value = value };
        }
        public Vector4 GetVector(int nameID) => m_Vectors.Find(p => p.id == nameID).value;
    }

    public class Texture : Object
    {
        [SerializeField] int m_Width, m_Height;
        public int width { get => m_Width; set => m_Width = value; }
        public int height { get => m_Height; set => m_Height = value; }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D _white;

        Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture => _white ??= new Texture2D(4, 4) { name = "UnityWhite" };
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] float m_PixelsPerUnit = 100f;

        Sprite() { }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public float pixelsPerUnit => m_PixelsPerUnit;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { m_Texture = texture, m_Rect = rect, m_PixelsPerUnit = pixelsPerUnit, name = "" };
    }
}
