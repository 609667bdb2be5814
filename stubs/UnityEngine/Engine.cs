// Stand-in for the Unity engine's player loop, time, application, log, layers and coroutines
// (UnityEngine.Time, Application, Debug, LayerMask, Coroutine, WaitForSeconds...), not the real
// engine: the host drives frames through UnityEngine.Engine, which exists only in this stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Stand-in only: the frame loop that the host (example, tests) drives.</summary>
    public static class Engine
    {
        internal sealed class Invocation
        {
            internal readonly MonoBehaviour target;
            internal readonly string method;
            internal readonly float due;
            internal readonly int frame;
            internal Invocation(MonoBehaviour target, string method, float due, int frame) { this.target = target; this.method = method; this.due = due; this.frame = frame; }
        }

        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>One frame: Start, ticks, triggers, Update, coroutines and Invokes, LateUpdate, end of frame, Destroys.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            Time.Advance(dt);
            foreach (var mb in Behaviours())
                if (!mb.started && Alive(mb))
                {
                    mb.started = true;
                    if (Messages.Send(mb, "Start") is IEnumerator routine && Alive(mb)) mb.StartCoroutine(routine);
                }
            foreach (var c in ActiveGameObjects().SelectMany(g => g.components).Where(Ticks).ToList())
                if (Alive(c)) c.EngineTick(Time.deltaTime);
            Physics.DispatchTriggers();
            foreach (var mb in Behaviours())
                if (mb.started && Alive(mb)) Messages.Send(mb, "Update");
            foreach (var co in coroutines.ToList())
                if (!co.done && !co.endOfFrame && co.Due()) co.Advance();
            foreach (var inv in invokes.Where(i => i.frame < Time.frameCount && i.due <= Time.time).OrderBy(i => i.due).ToList())
            {
                invokes.Remove(inv);
                if (inv.target != null) Messages.Send(inv.target, inv.method);
            }
            foreach (var mb in Behaviours())
                if (mb.started && Alive(mb)) Messages.Send(mb, "LateUpdate");
            foreach (var co in coroutines.ToList())
                if (!co.done && co.endOfFrame) co.Advance();
            coroutines.RemoveAll(co => co.done);
            foreach (var d in pendingDestroys.Where(d => d.due <= Time.time).ToList())
            {
                pendingDestroys.Remove(d);
                Object.DestroyNow(d.obj);
            }
        }

        /// <summary>Runs frames for the given game time (stops early once Application.Quit was called).</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (int i = 0, n = (int)Math.Ceiling(seconds / dt - 1e-4); i < n && !QuitRequested; i++) Step(dt);
        }

        /// <summary>For tests: unloads the loaded scenes and destroys every GameObject outside DontDestroyOnLoad.</summary>
        public static void Reset()
        {
            SceneManager.UnloadAll();
            pendingDestroys.RemoveAll(d => d.obj == null);
            coroutines.RemoveAll(co => co.done || co.owner == null);
            invokes.RemoveAll(i => i.target == null);
            QuitRequested = false;
        }

        /// <summary>
        /// Loads a scene: it is the active scene while populate makes its objects, then sceneLoaded
        /// fires (Additive) and the scene is returned.
        /// </summary>
        public static Scene LoadScene(string name, Action populate)
        {
            var scene = SceneManager.CreateScene(name);
            var previous = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(scene);
            try
            {
                populate?.Invoke();
            }
            finally
            {
                SceneManager.SetActiveScene(previous);
            }
            SceneManager.FireLoaded(scene);
            return scene;
        }

        /// <summary>Active GameObjects of every loaded scene, DontDestroyOnLoad included, depth first.</summary>
        internal static List<GameObject> ActiveGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var root in SceneManager.AllRoots()) Walk(root, list);
            return list;
        }

        static void Walk(GameObject go, List<GameObject> list)
        {
            if (!go.activeSelf) return;
            list.Add(go);
            foreach (var child in go.transform.children) Walk(child.gameObject, list);
        }

        static readonly Dictionary<Type, bool> ticking = new Dictionary<Type, bool>();

        /// <summary>The component's type overrides EngineTick (cached per type).</summary>
        static bool Ticks(Component c)
        {
            var type = c.GetType();
            if (!ticking.TryGetValue(type, out var yes))
                ticking[type] = yes = type.GetMethod(nameof(Component.EngineTick), BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType != typeof(Component);
            return yes;
        }

        static List<MonoBehaviour> Behaviours() => ActiveGameObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>Not destroyed, on an active GameObject, and enabled when it is a behaviour.</summary>
        static bool Alive(Component c) => c != null && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.isEnabled);
    }

    /// <summary>Base of what a coroutine can yield.</summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A scene operation; the stand-in finishes it at once.</summary>
    public class AsyncOperation : YieldInstruction
    {
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, endOfFrame;
        int resumeFrame;
        float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Due() => Time.frameCount >= resumeFrame && Time.time >= resumeTime;

        /// <summary>Runs until the next yield; a yielded IEnumerator runs nested to its end first.</summary>
        internal void Advance()
        {
            endOfFrame = false;
            while (stack.Count > 0 && !done)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                resumeFrame = Time.frameCount + 1;
                resumeTime = 0f;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        resumeTime = Time.time + w.seconds;
                        break;
                    case WaitForEndOfFrame _:
                        endOfFrame = true;
                        break;
                }
                return;
            }
            done = true;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
        }
    }

    public enum LogType { Error, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Every Debug log line.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>Asks the player to quit: the stand-in sets Engine.QuitRequested.</summary>
        public static void Quit() => Engine.QuitRequested = true;

        internal static void Log(string message, string stackTrace, LogType type)
        {
            Console.WriteLine(message);
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }

    /// <summary>The log: the console, and Application.logMessageReceived.</summary>
    public static class Debug
    {
        public static void LogError(object message) => Application.Log(message?.ToString(), "", LogType.Error);
        public static void LogException(Exception exception) => Application.Log(exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
    }

    /// <summary>A set of layers; the stand-in's layer names are a fixed table.</summary>
    public struct LayerMask
    {
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "Player", "Water", "UI", "Props", "Room",
            "Colliders", "Enemies", "ScanNode", "InteractableObject", "Terrain", "Foliage", "Triggers", "PlayerRagdoll",
            "MapHazards", "Railing", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
        };

        public int value { get; set; }

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] : "";
    }
}
