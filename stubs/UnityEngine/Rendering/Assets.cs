// Stand-in for the Unity engine: Shader, Material (float property values kept by property id), and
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

        [SerializeField] Shader m_Shader;
        [SerializeField] List<FloatProperty> m_Floats = new();
        [SerializeField] Vector2 m_MainTextureScale = Vector2.one;

        Material() { }
        public Material(Shader shader) { m_Shader = shader; name = shader ? shader.name : ""; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_Floats = new List<FloatProperty>(source.m_Floats);
            m_MainTextureScale = source.m_MainTextureScale;
            name = source.name;
        }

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

        /// <summary>
        /// SetVector has an empty body in this stub, so the vector is dropped, unlike Unity, where
        /// the material keeps it.
        /// </summary>
        public void SetVector(int nameID, Vector4 value) { }
    }

    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        static Texture2D _white;

        Texture2D() { }
        public static Texture2D whiteTexture => _white ??= new Texture2D { name = "UnityWhite" };
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        /// <summary>
        /// This stub ignores the texture, rect, pivot and pixels per unit, unlike Unity, which
        /// builds the sprite from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { name = "" };
    }
}
