// Stand-in for the Unity 4 engine's UnityEngine.MonoBehaviour: script messages found by name, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Every script not yet destroyed, in creation order: the order messages go out in.
        internal static readonly List<MonoBehaviour> s_all = new List<MonoBehaviour>();
        readonly MethodInfo[] m_hooks;
        bool m_awoken, m_running, m_started;

        public MonoBehaviour() { m_hooks = Messages.Hooks(GetType()); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return new Coroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            // A name that matches no method of the script's type gives a null method here, so the
            // call throws, whereas Unity logs that the coroutine couldn't be started and carries
            // on.
            return StartCoroutine((IEnumerator)Messages.Find(GetType(), methodName).Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null));
        }

        bool Active() { return !m_dying && m_gameObject.activeInHierarchy; }

        // Awake when first active; OnEnable/OnDisable when enabled-and-active changes; coroutines stop when inactive.
        // A clone being built waits until all its fields are copied.
        internal override void Refresh()
        {
            if (m_gameObject.m_building) return;
            if (Active() && !m_awoken)
            {
                m_awoken = true;
                Send(Messages.Awake);
            }
            bool run = m_enabled && Active();
            if (run != m_running)
            {
                m_running = run;
                Send(run ? Messages.OnEnable : Messages.OnDisable);
            }
            if (!Active()) Coroutine.StopAll(this);
        }

        internal void SendDestroy()
        {
            if (m_awoken) Send(Messages.OnDestroy);
        }

        void Send(int hook)
        {
            if (m_hooks[hook] != null) Call(m_hooks[hook], null);
        }

        void Call(MethodInfo method, object[] args)
        {
            if (method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine) StartCoroutine(routine);
        }

        internal void Call(string methodName, object value)
        {
            MethodInfo method = Messages.Find(GetType(), methodName);
            if (method != null) Call(method, method.GetParameters().Length == 0 ? null : new[] { value });
        }

        // One message to every running script, as the engine sends OnLevelWasLoaded and OnApplicationQuit.
        internal static void Broadcast(string methodName, object value)
        {
            foreach (MonoBehaviour b in s_all.ToArray())
                if (b.m_running) b.Call(methodName, value);
        }

        // What the engine sends the running scripts on a camera's object once that camera has rendered.
        internal static void PostRender(GameObject camera)
        {
            foreach (MonoBehaviour b in s_all.ToArray())
                if (b.m_running && b.m_started && b.m_gameObject == camera) b.Call("OnPostRender", null);
        }

        internal static void RunStarts()
        {
            for (bool again = true; again; )
            {
                again = false;
                foreach (MonoBehaviour b in s_all.ToArray())
                    if (b.m_running && !b.m_started)
                    {
                        b.m_started = true;
                        again = true;
                        b.Send(Messages.Start);
                    }
            }
        }

        internal static void RunAll(int hook)
        {
            foreach (MonoBehaviour b in s_all.ToArray())
                if (b.m_running && b.m_started) b.Send(hook);
        }
    }

    // The messages a script's type answers, looked up once per type: on the most derived type first, private ones too.
    static class Messages
    {
        internal const int Awake = 0, OnEnable = 1, Start = 2, FixedUpdate = 3, Update = 4, LateUpdate = 5, OnDisable = 6, OnDestroy = 7;
        static readonly string[] s_hookNames = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> s_hooks = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<(Type, string), MethodInfo> s_found = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo[] Hooks(Type type)
        {
            if (!s_hooks.TryGetValue(type, out MethodInfo[] hooks))
            {
                hooks = new MethodInfo[s_hookNames.Length];
                for (int i = 0; i < hooks.Length; i++) hooks[i] = Lookup(type, s_hookNames[i], 0);
                s_hooks[type] = hooks;
            }
            return hooks;
        }

        // A method of that name taking no argument or one.
        internal static MethodInfo Find(Type type, string name)
        {
            if (!s_found.TryGetValue((type, name), out MethodInfo method)) s_found[(type, name)] = method = Lookup(type, name, 1);
            return method;
        }

        static MethodInfo Lookup(Type type, string name, int maxParameters)
        {
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == name && m.GetParameters().Length <= maxParameters) return m;
            return null;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    // A running coroutine: a stack of iterators (a yielded IEnumerator runs to its end first) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();
        readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_waitFor;
        int m_frame;
        double m_until;
        bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
            s_running.Add(this);
            Step();
        }

        // Runs until the next yield; null, or anything else not waited for, resumes in the next frame.
        void Step()
        {
            while (!m_done)
            {
                if (!m_stack.Peek().MoveNext())
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) Stop();
                    continue;
                }
                if (m_done) return;
                object yielded = m_stack.Peek().Current;
                if (yielded is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                m_waitFor = yielded;
                m_frame = Time.s_frame;
                if (yielded is WaitForSeconds wait) m_until = Time.s_time + wait.m_seconds;
                return;
            }
        }

        bool Ready()
        {
            if (Time.s_frame <= m_frame) return false;
            if (m_waitFor is WaitForSeconds) return Time.s_time >= m_until;
            if (m_waitFor is AsyncOperation operation) return operation.isDone;
            if (m_waitFor is Coroutine other) return other.m_done;
            return true;
        }

        void Stop()
        {
            m_done = true;
            s_running.Remove(this);
        }

        internal static void RunAll()
        {
            foreach (Coroutine c in s_running.ToArray())
                if (!c.m_done && c.Ready()) c.Step();
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            for (int i = s_running.Count - 1; i >= 0; i--)
                if (ReferenceEquals(s_running[i].m_owner, owner)) s_running[i].Stop();
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}
