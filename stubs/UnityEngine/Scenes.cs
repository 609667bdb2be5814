// Stand-in for the Unity engine's scenes (UnityEngine.SceneManagement.Scene, SceneManager) and
// UnityEngine.Events.UnityAction, not the real engine: scenes are named lists of root GameObjects that
// the host makes with UnityEngine.Engine.LoadScene; unloading destroys their objects.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Additive }

    /// <summary>A handle on a scene; equal when the handles are.</summary>
    public struct Scene
    {
        internal Scene(int handle) { this.handle = handle; }

        public int handle { get; }
        public string name => SceneManager.Data(this)?.name;
        public bool isLoaded => SceneManager.Data(this)?.isLoaded ?? false;
        public GameObject[] GetRootGameObjects() => SceneManager.Data(this)?.roots.ToArray() ?? new GameObject[0];

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object other) => other is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    /// <summary>The loaded scenes, the active one (new roots land there), and the load / unload events.</summary>
    public static class SceneManager
    {
        internal sealed class SceneData
        {
            internal string name;
            internal bool isLoaded = true;
            internal readonly List<GameObject> roots = new List<GameObject>();
        }

        static int nextHandle;
        static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        static readonly List<Scene> loaded = new List<Scene>();
        static Scene active, first;
        internal static readonly Scene dontDestroy;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        static SceneManager()
        {
            dontDestroy = New("DontDestroyOnLoad");
            active = first = CreateScene("SampleScene");
        }

        public static Scene GetActiveScene() => active;
        public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene == dontDestroy) return false;
            active = scene;
            return true;
        }

        /// <summary>A new empty scene, loaded at once.</summary>
        public static Scene CreateScene(string sceneName)
        {
            var scene = New(sceneName);
            loaded.Add(scene);
            return scene;
        }

        /// <summary>Moves a root GameObject into another scene.</summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent == null && scene.isLoaded) MoveRoot(go, scene);
        }

        /// <summary>Unloads at once: the scene's objects are destroyed, then sceneUnloaded fires.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = Data(scene);
            if (data == null || !data.isLoaded || scene == dontDestroy) return null;
            foreach (var root in data.roots.ToArray()) Object.DestroyNow(root);
            data.isLoaded = false;
            loaded.Remove(scene);
            if (active == scene) active = loaded.Count > 0 ? loaded[0] : first = CreateScene("SampleScene");
            sceneUnloaded?.Invoke(scene);
            scenes.Remove(scene.handle);
            return new AsyncOperation();
        }

        static Scene New(string name)
        {
            scenes[++nextHandle] = new SceneData { name = name };
            return new Scene(nextHandle);
        }

        internal static SceneData Data(Scene scene) => scenes.TryGetValue(scene.handle, out var d) ? d : null;
        internal static List<GameObject> Roots(Scene scene) => Data(scene)?.roots;

        internal static void MoveRoot(GameObject go, Scene scene)
        {
            Roots(go.rootScene)?.Remove(go);
            go.rootScene = scene;
            Roots(scene)?.Add(go);
        }

        /// <summary>Roots of every loaded scene and of DontDestroyOnLoad (a snapshot).</summary>
        internal static List<GameObject> AllRoots() => loaded.Append(dontDestroy).SelectMany(s => Roots(s)).ToList();

        internal static void FireLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Additive);

        /// <summary>Engine.Reset: unloads every scene but the first, whose objects are destroyed.</summary>
        internal static void UnloadAll()
        {
            foreach (var scene in loaded.ToArray())
                if (scene != first) UnloadSceneAsync(scene);
            foreach (var root in Roots(first).ToArray()) Object.DestroyNow(root);
            active = first;
        }
    }
}
