// Stand-in for Unity's UnityEngine (not the real engine): the frame loop (PlayerLoop.Tick), engine messages, coroutines, the sync context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static List<GameObject> objects = new();
        internal static List<Component> comps = new();
        internal static List<Coroutine> coroutines = new();
        internal static List<Object> destroyQueue = new();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        sealed class UnityContext : SynchronizationContext
        {
            internal readonly Queue<(SendOrPostCallback, object)> queue = new();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            internal void Drain()
            {
                int n; lock (queue) n = queue.Count;
                for (; n > 0; n--)
                {
                    (SendOrPostCallback d, object s) item;
                    lock (queue) { if (queue.Count == 0) return; item = queue.Dequeue(); }
                    Safe(() => item.d(item.s));
                }
            }
        }
        static readonly UnityContext context = new();

        public static void Run(Action action)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Safe(action);
        }

        static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
        }

        /// <summary>
        /// Each tick sends only Start and Update to components, while Unity's frame also sends
        /// FixedUpdate and LateUpdate.
        /// </summary>
        public static void Tick()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            context.Drain();
            for (int i = 0; i < comps.Count; i++)
            {
                var c = comps[i];
                if (c.started || !c.awoken || c.destroyed || c.go.isAsset || !c.go.activeInHierarchy || c is Behaviour b && !b.enabled) continue;
                c.started = true;
                Send(c, "Start");
            }
            foreach (var c in comps.ToArray())
                if (c is MonoBehaviour m && m.started && !m.destroyed && !m.go.isAsset && m.enabled && m.go.activeInHierarchy) Send(m, "Update");
            foreach (var co in coroutines.ToArray())
                if (!co.done) { if (co.owner.destroyed) co.done = true; else Step(co); }
            coroutines.RemoveAll(co => co.done);
            context.Drain();
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        /// <summary>
        /// Destroying sends only OnDestroy, and only to awoken components, while Unity first sends
        /// OnDisable to enabled, active behaviours.
        /// </summary>
        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (var ch in g.transform.children.ToArray()) DestroyNow(ch.gameObject);
                foreach (var c in g.comps.ToArray()) DestroyNow(c);
                g.transform.parent?.children.Remove(g.transform);
                objects.Remove(g);
            }
            else if (o is Component c)
            {
                if (c.awoken) Send(c, "OnDestroy");
                c.go.comps.Remove(c);
                comps.Remove(c);
            }
            o.destroyed = true;
        }

        public static void Reset()
        {
            objects.Clear(); comps.Clear(); coroutines.Clear(); destroyQueue.Clear();
            lock (context.queue) context.queue.Clear();
            Resources.registry.Clear(); Shader.cache.Clear();
        }

        internal static void TryAwake(Component c)
        {
            if (c.awoken || c.destroyed || !c.go.activeInHierarchy) return;
            c.awoken = true;
            Send(c, "Awake");
        }

        internal static void AwakeTree(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.comps.ToArray()) TryAwake(c);
            foreach (var ch in g.transform.children.ToArray()) AwakeTree(ch.gameObject);
        }

        static void Send(Component c, string msg)
        {
            var t = c.GetType();
            if (!messages.TryGetValue((t, msg), out var m))
            {
                for (var b = t; m == null && b != null && b != typeof(Component); b = b.BaseType)
                    m = b.GetMethod(msg, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(t, msg)] = m;
            }
            if (m == null) return;
            Safe(() =>
            {
                object r;
                try { r = m.Invoke(c, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
                if (r is IEnumerator e2 && c is MonoBehaviour mb) mb.StartCoroutine(e2);
            });
        }

        /// <summary>
        /// Any yielded value other than an unfinished Coroutine or a nested IEnumerator resumes on
        /// the next Tick, so an instruction such as Unity's WaitForSeconds does not wait out its
        /// time here.
        /// </summary>
        internal static void Step(Coroutine co)
        {
            try
            {
                while (co.stack.Count > 0)
                {
                    var top = co.stack.Peek();
                    if (top.Current is Coroutine w && !w.done) return;
                    if (!top.MoveNext()) { co.stack.Pop(); continue; }
                    if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
                    return;
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            co.done = true;
        }
    }
}
