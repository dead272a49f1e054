// Stand-in for the Unity engine: the loaded scene and its player loop, Time, Debug and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The objects the host loads and the ones Instantiate makes. Objects that are never loaded,
    /// such as prefab templates, run no scripts.
    /// </summary>
    public static class Scene
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<IEnumerator> coroutines = new List<IEnumerator>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Empties the scene and sets the clock back to 0.</summary>
        public static void Clear()
        {
            objects.Clear();
            started.Clear();
            coroutines.Clear();
            Time.time = 0;
        }

        /// <summary>Loads objects with their children; their scripts wake now and start on the next frame.</summary>
        public static void Load(params GameObject[] roots)
        {
            foreach (GameObject root in roots) Add(root);
        }

        internal static void Add(GameObject root)
        {
            var added = new List<GameObject>();
            Collect(root, added);
            objects.AddRange(added);
            foreach (MonoBehaviour script in added.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
            {
                Send(script, "Awake");
            }
        }

        static void Collect(GameObject o, List<GameObject> into)
        {
            into.Add(o);
            foreach (Transform child in o.transform.children) Collect(child.gameObject, into);
        }

        internal static IEnumerable<T> All<T>() => objects.SelectMany(o => o.components.OfType<T>());

        /// <summary>Runs one frame: Start, FixedUpdate, the physics step, Update, then coroutines.</summary>
        public static void Frame()
        {
            List<MonoBehaviour> fresh;
            while ((fresh = All<MonoBehaviour>().Where(s => !started.Contains(s)).ToList()).Count > 0)
            {
                foreach (MonoBehaviour script in fresh)
                {
                    started.Add(script);
                    if (Send(script, "Start") is IEnumerator routine) StartCoroutine(routine);
                }
            }
            List<MonoBehaviour> scripts = All<MonoBehaviour>().Where(started.Contains).ToList();
            foreach (MonoBehaviour script in scripts) Send(script, "FixedUpdate");
            Physics.Step(Time.fixedDeltaTime);
            foreach (MonoBehaviour script in scripts) Send(script, "Update");
            foreach (IEnumerator routine in coroutines.ToList())
            {
                if (routine.Current is WaitUntil wait && !Guard(() => wait.predicate(), routine)) continue;
                Resume(routine);
            }
            Time.time += Time.fixedDeltaTime;
        }

        static void StartCoroutine(IEnumerator routine)
        {
            coroutines.Add(routine);
            Resume(routine);
        }

        static void Resume(IEnumerator routine)
        {
            if (!Guard(routine.MoveNext, routine)) coroutines.Remove(routine);
        }

        /// <summary>Runs a step of a coroutine; an exception is logged and ends it.</summary>
        static bool Guard(Func<bool> step, IEnumerator routine)
        {
            try { return step(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                coroutines.Remove(routine);
                return false;
            }
        }

        /// <summary>Calls a script's method by name, public or not, as Unity's messages do.</summary>
        internal static object Send(MonoBehaviour script, string message, params object[] args)
        {
            if (!methods.TryGetValue((script.GetType(), message), out MethodInfo method))
            {
                method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                methods[(script.GetType(), message)] = method;
            }
            if (method == null) return null;
            try { return method.Invoke(script, method.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        /// <summary>Advances by fixedDeltaTime each frame.</summary>
        public static float time { get; internal set; }
        private static readonly long start = System.Diagnostics.Stopwatch.GetTimestamp();
        /// <summary>Wall-clock seconds since the engine was loaded.</summary>
        public static float realtimeSinceStartup => (float)System.Diagnostics.Stopwatch.GetElapsedTime(start).TotalSeconds;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogException(Exception e) { Console.Error.WriteLine($"{e.GetType().Name}: {e.Message}\n{e.StackTrace}"); }
    }
}
