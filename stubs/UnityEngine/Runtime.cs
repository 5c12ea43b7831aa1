// Stand-in for the Unity engine's player loop and runtime services (UnityEngine: Coroutine,
// YieldInstruction, WaitForEndOfFrame, SerializeField, Debug, Time, Input, KeyCode,
// PlayerPrefs; UnityEngine.SceneManagement: SceneManager, Scene, LoadSceneMode;
// UnityEngine.Serialization). Unity cannot run here: a host (a test, the example) advances frames with
// EngineLoop.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop, driven by the host.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Each frame: Start once, then Update, on active behaviours, then one step of each running
        /// coroutine.
        /// </summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Time.frameCount++;
                // Routines started during this frame first resume in the next one.
                var running = coroutines.ToList();
                var behaviours = GameObject.all.ToList().SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
                foreach (var behaviour in behaviours.Where(b => !b.started && b.isActiveAndEnabled))
                {
                    behaviour.started = true;
                    if (Call(behaviour, "Start") is IEnumerator routine) behaviour.StartCoroutine(routine);
                }
                foreach (var behaviour in behaviours.Where(b => b.isActiveAndEnabled)) Call(behaviour, "Update");
                foreach (var coroutine in running) coroutine.Step();
            }
        }

        /// <summary>
        /// Calls the parameterless method of that name that the object's class or a base declares,
        /// public or not, as the engine calls its messages.
        /// </summary>
        internal static object Call(object target, string method)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (info != null) return info.Invoke(target, null);
            }
            return null;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// A routine run by its behaviour: null and WaitForEndOfFrame wait one frame, a yielded
    /// Coroutine waits until it is done, a yielded IEnumerator runs inside.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private object waitingFor;

        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal void Step()
        {
            if (done) return;
            if (owner == null)
            {
                Finish();
                return;
            }
            if (!owner.gameObject.activeInHierarchy) return;
            if (waitingFor is Coroutine c && !c.done) return;
            while (routines.Count > 0)
            {
                var routine = routines.Peek();
                if (!routine.MoveNext())
                {
                    routines.Pop();
                    continue;
                }
                waitingFor = routine.Current;
                if (waitingFor is IEnumerator inner)
                {
                    routines.Push(inner);
                    continue;
                }
                return;
            }
            Finish();
        }

        private void Finish()
        {
            done = true;
            EngineLoop.coroutines.Remove(this);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    /// <summary>
    /// Writes every message to the console.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogErrorFormat(string format, params object[] args) => Console.WriteLine("Error: " + string.Format(format, args));
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        LeftControl = 306,
    }

    /// <summary>
    /// No device: plain values a host sets, and no key held.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool anyKeyDown;

        public static bool GetKey(KeyCode key) => false;
    }

    /// <summary>
    /// Kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static bool HasKey(string key) => ints.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => ints[key] = value;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
    }

    public struct Scene { }

    /// <summary>
    /// Scene files are not read: loading a scene destroys every object that DontDestroyOnLoad did not
    /// keep and raises sceneLoaded.
    /// </summary>
    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName)
        {
            foreach (var obj in GameObject.all.Where(o => o.transform.parent is null && !o.keptOnLoad).ToList())
            {
                Object.Destroy(obj);
            }
            sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>
    /// src only imports this namespace; this type lets it exist.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
