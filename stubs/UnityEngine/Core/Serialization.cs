// Stand-in for the Unity engine: Unity's serialization rules, used by Instantiate (clone with
// references inside the clone remapped) and by JsonUtility (real JSON of the serialized fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Serial
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new();

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (_fields.TryGetValue(type, out var result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)))
                                && IsSerializable(f.FieldType)));
            return _fields[type] = list.ToArray();
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Jagged arrays and nested lists pass this check whenever their innermost element
            // does, whereas Unity does not serialize an array or list whose element is itself an
            // array or list.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || t == typeof(object) || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"));
        }

        /// <summary>Copies a value as Unity's serializer would, mapping references found in <paramref name="map"/>.</summary>
        internal static object Copy(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            // A null plain-class field stays null in the clone here, whereas Unity's serializer
            // does not keep null for serializable classes and gives the clone a new default
            // instance.
            if (value == null) return null;
            switch (value)
            {
                case Object o: return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
                case string: return value;
            }
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum) return value;
            if (depth > 10) return null;
            if (t.IsArray)
            {
                var src = (Array)value;
                var arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(Copy(src.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return arr;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                var el = t.GetGenericArguments()[0];
                foreach (var item in list) copy.Add(Copy(item, el, map, depth + 1));
                return copy;
            }
            var fields = Fields(t);
            if (t.IsValueType && fields.All(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum)) return value;
            var clone = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);
            CopyFields(value, clone, map, depth + 1);
            return clone;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original is null || !original.IsAlive) throw new ArgumentException("The Object you want to instantiate is null.");
            Engine.EnsureInit();
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                var root = CloneTree(srcGo, map);
                foreach (var (src, dst) in map.ToList())
                    if (src is Component && src is not Transform) Serial.CopyFields(src, dst, map, 0);
                root.name = srcGo.name + "(Clone)";
                if (parent != null)
                {
                    root.transform.SetParentInternal(parent);
                    if (worldPositionStays) { root.transform.position = srcGo.transform.position; root.transform.rotation = srcGo.transform.rotation; }
                }
                else Engine.PlaceNew(root);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
                Engine.RefreshActivation(root);
                return original is GameObject ? root : map[original];
            }
            var clone = (Object)Activator.CreateInstance(original.GetType(), true);
            Serial.CopyFields(original, clone, null, 0);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, register: false)
            {
                tag = src.tag, layer = src.layer, isStatic = src.isStatic,
            };
            if (!src.activeSelf) go.SetActiveSilently(false);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            if (src.transform is RectTransform srcRect) Serial.CopyFields(srcRect, go.transform, null, 0);
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                copy.OnAttached();
                map[c] = copy;
            }
            foreach (var child in src.transform._children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform._parent = go.transform;
                go.transform._children.Add(cc.transform);
            }
            return go;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var ms = new System.IO.MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // A type derived from Object, such as a ScriptableObject, is created and filled here,
            // whereas Unity's FromJson rejects such types and only FromJsonOverwrite can fill
            // them.
            var obj = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            using var doc = JsonDocument.Parse(json);
            return Fill(obj, doc.RootElement);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using var doc = JsonDocument.Parse(json);
            Fill(objectToOverwrite, doc.RootElement);
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Serial.Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            switch (v)
            {
                case null when t == typeof(string): w.WriteStringValue(""); return;
                case null when typeof(Object).IsAssignableFrom(t): w.WriteStartObject(); w.WriteNumber("instanceID", 0); w.WriteEndObject(); return;
                case null when t.IsArray || typeof(IList).IsAssignableFrom(t): w.WriteStartArray(); w.WriteEndArray(); return;
                case null: WriteObject(w, Activator.CreateInstance(t, true), depth); return;
                case Object o: w.WriteStartObject(); w.WriteNumber("instanceID", o.GetInstanceID()); w.WriteEndObject(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e)); return;
                case float f: w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: w.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case ulong ul: w.WriteNumberValue(ul); return;
                case char c: w.WriteNumberValue(c); return;
                case IConvertible when v.GetType().IsPrimitive: w.WriteNumberValue(Convert.ToInt64(v)); return;
                case IList list:
                    var el = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    w.WriteStartArray();
                    foreach (var item in list) WriteValue(w, item, el, depth + 1);
                    w.WriteEndArray();
                    return;
                default:
                    if (depth > 10) { w.WriteNullValue(); return; }
                    WriteObject(w, v, depth);
                    return;
            }
        }

        static object Fill(object obj, JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object) return obj;
            foreach (var f in Serial.Fields(obj.GetType()))
                if (e.TryGetProperty(f.Name, out var p)) f.SetValue(obj, Read(p, f.FieldType, f.GetValue(obj)));
            return obj;
        }

        static object Read(JsonElement e, Type t, object current)
        {
            if (typeof(Object).IsAssignableFrom(t)) return current;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : current;
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t == typeof(bool)) return e.GetBoolean();
            if (t == typeof(float)) return (float)e.GetDouble();
            if (t == typeof(double)) return e.GetDouble();
            if (t == typeof(ulong)) return e.GetUInt64();
            if (t == typeof(char)) return (char)e.GetInt32();
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDecimal(), t, CultureInfo.InvariantCulture);
            if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                var el = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = e.EnumerateArray().Select(x => Read(x, el, el.IsValueType ? Activator.CreateInstance(el) : null)).ToList();
                if (t.IsArray) { var arr = Array.CreateInstance(el, items.Count); for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i); return arr; }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var i in items) list.Add(i);
                return list;
            }
            var target = current ?? (t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true));
            return Fill(target, e);
        }
    }
}
