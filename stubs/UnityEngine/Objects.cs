// Stand-in for Unity's UnityEngine (not the real engine): Object, GameObject, components, Transform, Instantiate/Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string m_Name = "";
        public virtual string name { get => m_Name; set => m_Name = value; }
        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";
        public static void Destroy(Object obj) { if (!IsNull(obj)) PlayerLoop.destroyQueue.Add(obj); }
        internal object Clone() => MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is Component c) return (T)(object)Copy(c.gameObject, null, false).comps[c.gameObject.comps.IndexOf(c)];
            if (original is GameObject g) return (T)(object)Copy(g, null, false);
            if (original is Material m) return (T)(object)new Material(m) { name = m.name + "(Clone)" };
            var map = new Dictionary<object, object>();
            var copy = (T)original.Clone();
            map[original] = copy;
            Cloner.RemapFields(copy, map, false);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var go = original is Component c ? c.gameObject : original as GameObject;
            if (go is null) return Instantiate(original);
            var copy = Copy(go, parent, true, position, rotation);
            return original is Component oc ? (T)(object)copy.comps[go.comps.IndexOf(oc)] : (T)(object)copy;
        }
        static GameObject Copy(GameObject src, Transform parent, bool posGiven, Vector3 pos = default, Quaternion rot = default)
        {
            var map = new Dictionary<object, object>();
            var gos = new List<GameObject>();
            void Collect(Transform t)
            {
                var g = (GameObject)t.gameObject.Clone();
                map[t.gameObject] = g; gos.Add(g);
                foreach (var comp in t.gameObject.comps) map[comp] = comp.Clone();
                foreach (var ch in t.children) Collect(ch);
            }
            Collect(src.transform);
            foreach (var g in gos)
            {
                Cloner.RemapFields(g, map, true);
                g.isAsset = false;
                foreach (var comp in g.comps) { Cloner.RemapFields(comp, map, true); comp.awoken = comp.started = false; PlayerLoop.comps.Add(comp); }
                PlayerLoop.objects.Add(g);
            }
            var root = gos[0];
            var rt = root.transform;
            rt.parent = null;
            root.name = src.name + "(Clone)";
            if (posGiven) { rt.parent_ = parent; parent?.children.Add(rt); rt.position = pos; rt.rotation = rot; }
            else { rt.localPosition = src.transform.position; rt.localRotation = src.transform.rotation; }
            PlayerLoop.AwakeTree(root);
            return root;
        }
    }

    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();
        internal static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var b = t; b != null && b != typeof(object); b = b.BaseType)
                list.InsertRange(0, b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fieldCache[t] = list.ToArray();
        }
        internal static bool IsPlainSerializable(Type t) => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t)
            && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        internal static void RemapFields(object o, Dictionary<object, object> map, bool all)
        {
            foreach (var f in Fields(o.GetType()))
            {
                if (!all && f.IsDefined(typeof(NonSerializedAttribute))) { f.SetValue(o, null); continue; }
                if (f.FieldType.IsValueType || f.FieldType == typeof(string)) continue;
                var v = f.GetValue(o);
                if (v != null) f.SetValue(o, Remap(v, map));
            }
        }
        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object) return map.TryGetValue(v, out var m) ? m : v;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = (Array)a.Clone(); map[v] = na;
                if (t.GetElementType().IsValueType || t.GetElementType() == typeof(string)) return na;
                for (int i = 0; i < na.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t); map[v] = nl;
                foreach (var e in (IList)v) nl.Add(Remap(e, map));
                return nl;
            }
            if (!IsPlainSerializable(t)) return v;
            var c = memberwise(v); map[v] = c;
            RemapFields(c, map, false);
            return c;
        }
        static readonly Func<object, object> memberwise = (Func<object, object>)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).CreateDelegate(typeof(Func<object, object>));

        internal static void ApplyDefaults(object o, int depth)
        {
            foreach (var f in Fields(o.GetType()))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(o) != null) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
                else if (depth < 2 && IsPlainSerializable(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
                {
                    var n = Activator.CreateInstance(t, true);
                    ApplyDefaults(n, depth + 1);
                    f.SetValue(o, n);
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new();
        internal bool isAsset;
        bool m_Active = true;
        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            PlayerLoop.objects.Add(this);
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            if (value) PlayerLoop.AwakeTree(this);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            PlayerLoop.comps.Add(c);
            Cloner.ApplyDefaults(c, 0);
            if (c is Transform t) transform = t;
            else PlayerLoop.TryAwake(c);
            return c;
        }
        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var r = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                r.AddRange(t.gameObject.comps.OfType<T>());
                foreach (var ch in t.children) Walk(ch);
            }
            Walk(transform);
            return r.ToArray();
        }
        /// <summary>
        /// Only a match against the whole name is tried here, so a name containing '/' is not
        /// followed as a path through the hierarchy, unlike Unity's GameObject.Find, which treats
        /// it as one.
        /// </summary>
        public static GameObject Find(string name) => PlayerLoop.objects.FirstOrDefault(g => !g.destroyed && !g.isAsset && g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        /// <summary>
        /// Setting this only changes the stored flag in this stub, whereas Unity also calls
        /// OnEnable or OnDisable on the behaviour when the flag changes on an active object.
        /// </summary>
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new();
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            PlayerLoop.Step(c);
            if (!c.done) PlayerLoop.coroutines.Add(c);
            return c;
        }
    }

    public class Transform : Component
    {
        internal Transform parent_;
        internal List<Transform> children = new();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        /// <summary>
        /// The setter is internal here and writes only the field, leaving both parents' children
        /// lists untouched, whereas in Unity the setter is public and acts like SetParent with
        /// world position kept.
        /// </summary>
        public Transform parent { get => parent_; internal set => parent_ = value; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) is null) return null;
            return t;
        }
        public Vector3 position
        {
            get => parent_ is null ? localPosition : parent_.TransformPoint(localPosition);
            set => localPosition = parent_ is null ? value : parent_.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parent_ is null ? localRotation : parent_.rotation * localRotation;
            set => localRotation = parent_ is null ? value : Quaternion.Inverse(parent_.rotation) * value;
        }
        public Vector3 lossyScale => parent_ is null ? localScale : Vector3.Scale(parent_.lossyScale, localScale);
        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parent_ is null ? v : parent_.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!(parent_ is null)) p = parent_.InverseTransformPoint(p);
            return Vector3.Scale(Inv(localScale), Quaternion.Inverse(localRotation) * (p - localPosition));
        }
        static Vector3 Inv(Vector3 s) => new(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, sc = lossyScale; var rot = rotation;
            parent_?.children.Remove(this);
            parent_ = p is null || p.destroyed ? null : p;
            parent_?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                localScale = parent_ is null ? sc : Vector3.Scale(sc, Inv(parent_.lossyScale));
            }
            PlayerLoop.AwakeTree(go);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }
}
