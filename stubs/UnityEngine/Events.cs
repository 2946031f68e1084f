// Stand-in for Unity's UnityEngine (not the real engine): UnityEvent with persistent listeners (as the scene wires them), and UIBehaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new();
        public void AddPersistentListener(Object target, string methodName, object argument = null) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        /// <summary>
        /// The method is chosen on every invoke by matching the runtime arguments against each
        /// public instance method of that name, falling back to a parameterless one, whereas Unity
        /// binds each persistent call from its saved mode and argument type.
        /// </summary>
        protected void Fire(object[] args)
        {
            foreach (var c in m_PersistentCalls.ToArray())
            {
                if (!c.target || string.IsNullOrEmpty(c.methodName)) continue;
                var pass = c.argument != null ? new[] { c.argument } : args;
                var ms = c.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == c.methodName).ToArray();
                var m = ms.FirstOrDefault(m => Fits(m, pass));
                if (m == null) { pass = Array.Empty<object>(); m = ms.FirstOrDefault(m => Fits(m, pass)); }
                if (m == null) throw new MissingMethodException(c.target.GetType().Name, c.methodName);
                var a = m.GetParameters().Select((p, i) => i < pass.Length ? pass[i] : p.DefaultValue).ToArray();
                Call(() => m.Invoke(c.target, a));
            }
        }
        static void Call(Func<object> f)
        {
            try { f(); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        static bool Fits(MethodInfo m, object[] args)
        {
            var ps = m.GetParameters();
            if (ps.Length < args.Length) return false;
            for (int i = 0; i < ps.Length; i++)
                if (i < args.Length ? !(args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i])) : !ps[i].HasDefaultValue) return false;
            return true;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke() => Fire(Array.Empty<object>());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => Fire(new object[] { arg0 });
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}
