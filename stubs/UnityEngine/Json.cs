// Stand-in for Unity's UnityEngine (not the real engine): JsonUtility with Unity's field rules, on System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0);
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            var o = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using var doc = JsonDocument.Parse(json);
            ReadObject(doc.RootElement, objectToOverwrite);
        }

        static IEnumerable<FieldInfo> Fields(Type t) => Cloner.Fields(t).Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))
            && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Supported(f.FieldType, true));

        static Type Elem(Type t) => t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null)
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Supported(Type t, bool allowList)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var e = Elem(t);
            if (e != null) return allowList && Supported(e, false);
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
            return Cloner.IsPlainSerializable(t);
        }

        static void WriteObject(Utf8JsonWriter w, object o, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(o.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(o), f.FieldType, depth);
            }
            w.WriteEndObject();
        }

        /// <summary>
        /// Any UnityEngine.Object field is written with instanceID 0 rather than the referenced
        /// object's instance ID as in Unity, and ReadValue sets such fields to null, so references
        /// never survive a round trip.
        /// </summary>
        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float) || t == typeof(double)) { var d = Convert.ToDouble(v); if (double.IsFinite(d)) { if (t == typeof(float)) w.WriteNumberValue((float)v); else w.WriteNumberValue(d); } else w.WriteNumberValue(0); }
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (typeof(Object).IsAssignableFrom(t)) { w.WriteStartObject(); w.WriteNumber("instanceID", 0); w.WriteEndObject(); }
            else if (Elem(t) is Type e)
            {
                w.WriteStartArray();
                if (v != null) foreach (var x in (IEnumerable)v) WriteValue(w, x, e, depth);
                w.WriteEndArray();
            }
            else if (depth >= 10) { w.WriteStartObject(); w.WriteEndObject(); }
            else WriteObject(w, v ?? Activator.CreateInstance(t, true), depth + 1);
        }

        static void ReadObject(JsonElement el, object o)
        {
            if (el.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Fields(o.GetType()))
                if (el.TryGetProperty(f.Name, out var p))
                    try { f.SetValue(o, ReadValue(p, f.FieldType, f.GetValue(o))); } catch (Exception) { }
        }

        static object ReadValue(JsonElement p, Type t, object old)
        {
            if (t == typeof(string)) return p.ValueKind == JsonValueKind.String ? p.GetString() : p.ValueKind == JsonValueKind.Null ? "" : old;
            if (t == typeof(bool)) return p.ValueKind == JsonValueKind.True ? true : p.ValueKind == JsonValueKind.False ? false : old;
            if (t.IsEnum) return p.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, p.GetInt64()) : old;
            if (t.IsPrimitive) return p.ValueKind == JsonValueKind.Number ? Convert.ChangeType(t == typeof(float) || t == typeof(double) ? p.GetDouble() : p.TryGetInt64(out var l) ? l : p.GetDouble(), t) : old;
            if (typeof(Object).IsAssignableFrom(t)) return null;
            if (Elem(t) is Type e)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                if (p.ValueKind == JsonValueKind.Array) foreach (var x in p.EnumerateArray()) list.Add(ReadValue(x, e, e.IsValueType ? Activator.CreateInstance(e) : null));
                if (!t.IsArray) return list;
                var a = Array.CreateInstance(e, list.Count); list.CopyTo(a, 0); return a;
            }
            if (p.ValueKind != JsonValueKind.Object) return old;
            var o = old ?? Activator.CreateInstance(t, true);
            ReadObject(p, o);
            return o;
        }
    }
}
