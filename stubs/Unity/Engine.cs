// Stand-in for the Unity engine (UnityEngine): the object model, logging, platform facts and
// coroutine types that the game-backend SDK calls. No engine is rebuilt: EngineLoop is a small
// frame loop that runs each live MonoBehaviour's Update and its coroutines when pumped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public class Object
    {
        public string name { get; set; }

        public static void DontDestroyOnLoad(Object target) { }

        public static void Destroy(Object obj)
        {
            // Removal takes effect at once here, while Unity destroys the object at the end of the
            // frame.
            if (obj is Component c) EngineLoop.Remove(c);
            if (obj is GameObject g) foreach (var c2 in g.Components.ToArray()) EngineLoop.Remove(c2);
        }

        public static T FindObjectOfType<T>() where T : Object => EngineLoop.Find<T>();

        /// <summary>
        /// Only null gives false in this stub. In Unity an object that Destroy has hit also gives
        /// false, but here it still tests true.
        /// </summary>
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            Components.Add(component);
            EngineLoop.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var c in Components) if (c is T t) return t;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> Routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            Routines.Add(coroutine);
            coroutine.Step();
            if (coroutine.Done) Routines.Remove(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => Routines.Remove(routine);

        public void StopAllCoroutines() => Routines.Clear();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class Resources
    {
        /// <summary>Assets registered by the host (a test or an example) under a path.</summary>
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object =>
            Assets.TryGetValue(path, out var asset) ? asset as T : null;

        public static Object Load(string path, Type systemTypeInstance) =>
            Assets.TryGetValue(path, out var asset) && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
    }

    public class PropertyAttribute : Attribute { }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Until;
        /// <summary>
        /// The wait is timed from when this object is constructed here. Unity times it from when
        /// the coroutine yields it.
        /// </summary>
        public WaitForSeconds(float seconds) { Until = Time.time + seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected set; }

        /// <summary>Raised once the operation is done (at once if it already is).</summary>
        public event Action<AsyncOperation> completed
        {
            add { OnCompleted(() => value(this)); }
            // Removing a handler does nothing in this stub, unlike Unity, which takes the handler
            // off.
            remove { }
        }

        protected virtual void OnCompleted(Action action) => action();
    }

    /// <summary>A running coroutine: an iterator stepped once a frame by EngineLoop.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        internal bool Done;

        internal Coroutine(IEnumerator routine) { stack.Push(routine); }

        internal void Step()
        {
            if (Blocked()) return;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitingOn = current;
                return;
            }
            Done = true;
        }

        private bool Blocked()
        {
            switch (waitingOn)
            {
                case CustomYieldInstruction c: return c.keepWaiting;
                case AsyncOperation op: return !op.isDone;
                case Coroutine co: return !co.Done;
                case WaitForSeconds w: return Time.time < w.Until;
                default: return false;
            }
        }
    }

    /// <summary>
    /// The frame loop: each Tick calls Update on every live MonoBehaviour that has one and steps
    /// its coroutines. A host program or a test pumps it.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<Component> live = new List<Component>();
        private static readonly DateTime started = DateTime.UtcNow;
        private static DateTime lastFrame = DateTime.UtcNow;

        internal static float Now => (float)(DateTime.UtcNow - started).TotalSeconds;
        internal static float DeltaTime;

        internal static void Add(Component c) { lock (live) live.Add(c); }
        internal static void Remove(Component c) { lock (live) live.Remove(c); }

        internal static T Find<T>() where T : Object
        {
            lock (live) foreach (var c in live) if (c is T t) return t;
            return null;
        }

        public static void Tick()
        {
            var now = DateTime.UtcNow;
            DeltaTime = (float)(now - lastFrame).TotalSeconds;
            lastFrame = now;
            Component[] snapshot;
            lock (live) snapshot = live.ToArray();
            foreach (var c in snapshot)
            {
                if (!(c is MonoBehaviour mb) || !mb.enabled) continue;
                var update = c.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                update?.Invoke(c, null);
                foreach (var routine in mb.Routines.ToArray())
                {
                    routine.Step();
                    if (routine.Done) mb.Routines.Remove(routine);
                }
            }
        }

        /// <summary>Pumps frames until the condition holds or the time runs out; true if it held.</summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Tick();
                System.Threading.Thread.Sleep(5);
            }
            return true;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Both read the wall clock at each call here. In Unity, time holds still within a frame
        /// and follows the time scale, while realtimeSinceStartup does not.
        /// </summary>
        public static float time => EngineLoop.Now;
        public static float realtimeSinceStartup => EngineLoop.Now;
        public static float deltaTime => EngineLoop.DeltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Application
    {
        /// <summary>The host sets these as the player would report them.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string identifier { get; set; } = string.Empty;
        public static string version { get; set; } = "1.0";
        public static bool isPlaying => true;

        /// <summary>The addresses OpenURL was asked to open, in order (no browser here).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        public static void OpenURL(string url) => OpenedURLs.Add(url);
        private static string dataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent");

        /// <summary>The player's writable data folder; it exists once asked for, as on a device.</summary>
        public static string persistentDataPath
        {
            get { System.IO.Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel => Environment.MachineName;
        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
    }
}
