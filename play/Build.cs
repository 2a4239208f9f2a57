/*
 * Builds scene objects, prefabs, components and ScriptableObject assets in code. Add and Asset
 * both run Defaults before Set, so serialized arrays, lists and plain serializable classes start
 * non-null, and the name, value pairs given afterwards override them. The UI helpers stack on each
 * other: Ui gives an object from Go a sized RectTransform, and Canvas, Text, Button, Slider and
 * Image each start from Ui.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the Unity editor does when it saves a scene or a prefab: objects, their components and
/// the components' Inspector fields, with the serializer's defaults (lists, arrays, events and
/// serializable classes are never null).
/// </summary>
public static class Build
{
    public static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, string layer = null, string tag = null)
    {
        var go = new GameObject(name);
        // worldPositionStays is false, so the localPosition set next is relative to the parent;
        // with no parent, x and y are world coordinates.
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        if (tag != null) go.tag = tag;
        return go;
    }

    /// <summary>A prefab asset: outside every scene; its children are assets too.</summary>
    public static GameObject Prefab(string name, string layer = null, string tag = null)
    {
        var go = StandIn.Prefab(name);
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        if (tag != null) go.tag = tag;
        return go;
    }

    /// <summary>Adds a component and sets its Inspector fields, given as name, value pairs.</summary>
    public static T Add<T>(this GameObject go, params object[] fields) where T : Component
    {
        var c = go.AddComponent<T>();
        // Defaults runs first, so the pairs passed in replace its empty lists and arrays rather
        // than being overwritten by them.
        Defaults(c, 0);
        return Set(c, fields);
    }

    public static T Set<T>(T target, params object[] fields)
    {
        // Pairs are read two at a time: an odd count throws IndexOutOfRangeException at the last
        // name, and a name that isn't a string throws InvalidCastException.
        for (int i = 0; i < fields.Length; i += 2) StandIn.Set(target, (string)fields[i], fields[i + 1]);
        return target;
    }

    public static T Asset<T>(string name, params object[] fields) where T : ScriptableObject
    {
        var so = ScriptableObject.CreateInstance<T>();
        so.name = name;
        Defaults(so, 0);
        return Set(so, fields);
    }

    static void Defaults(object target, int depth)
    {
        // Climbs from the runtime type through its base types and stops at the first type declared
        // in UnityEngine's own assembly, so engine fields are never touched; DeclaredOnly visits
        // each field once, at its declaring type.
        for (var t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            // Skips readonly fields, [NonSerialized] ones, private fields without
            // [SerializeField], and any field that already holds a value, so field initializers
            // are kept.
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(target) != null) continue;
            var ft = f.FieldType;
            object value = null;
            // An array gets zero elements and a List<> a new empty list. A non-abstract
            // [Serializable] class that isn't a UnityEngine.Object and has a parameterless
            // constructor gets a new instance. Other types, such as strings and object references,
            // stay null.
            if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
            else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
            else if (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(ft)
                     && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                value = Activator.CreateInstance(ft, true);
                // Nesting stops at depth 4: a component's serializable field is filled at depth 1,
                // and an instance five levels down is created with its own fields left as they
                // are.
                if (depth < 4) Defaults(value, depth + 1);
            }
            if (value != null) f.SetValue(target, value);
        }
    }

    public static Sprite Sprite(string name)
    {
        // A 16 px rect at 16 pixels per unit makes a one-unit sprite with its pivot at the centre.
        var s = UnityEngine.Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16);
        s.name = name;
        return s;
    }

    public static Material Material(string name) => new Material(Shader.Find(name)) { name = name };

    #region UI

    public static GameObject Ui(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 30)
    {
        var go = Go(name, parent);
        // The RectTransform replaces the plain Transform; with its centred default anchors,
        // sizeDelta is the actual width and height.
        var rt = go.AddComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(width, height);
        return go;
    }

    public static GameObject Canvas(string name, Transform parent = null, RenderMode mode = RenderMode.ScreenSpaceOverlay, bool raycaster = true)
    {
        var go = Ui(name, parent, 0, 0, 1920, 1080);
        go.Add<Canvas>().renderMode = mode;
        if (raycaster) go.Add<GraphicRaycaster>();
        return go;
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text = "", float x = 0, float y = 0)
    {
        var t = Ui(name, parent, x, y).Add<TextMeshProUGUI>();
        t.text = text;
        // Text and plain images take no raycasts, so clicks pass through them to the buttons
        // beneath.
        t.raycastTarget = false;
        return t;
    }

    public static Button Button(string name, Transform parent, float x = 0, float y = 0)
    {
        var go = Ui(name, parent, x, y, 200, 40);
        go.Add<Image>();
        Text("Label", go.transform, name);
        return go.Add<Button>();
    }

    public static Slider Slider(string name, Transform parent, float x = 0, float y = 0, bool raycastTarget = true)
    {
        var go = Ui(name, parent, x, y, 200, 20);
        // Without the Image, the slider has no graphic to receive pointer raycasts.
        if (raycastTarget) go.Add<Image>();
        return go.Add<Slider>();
    }

    public static Image Image(string name, Transform parent, float x = 0, float y = 0)
    {
        var image = Ui(name, parent, x, y).Add<Image>();
        image.raycastTarget = false;
        return image;
    }

    #endregion
}
