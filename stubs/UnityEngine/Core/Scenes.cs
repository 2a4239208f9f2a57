// Stand-in for the Unity engine: scenes, SceneManager and AsyncOperation.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None = 0, Physics2D = 1, Physics3D = 2 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
        public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode) { loadSceneMode = mode; localPhysicsMode = physicsMode; }
    }
    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;
        public CreateSceneParameters(LocalPhysicsMode physicsMode) { localPhysicsMode = physicsMode; }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneRecord record;
        internal Scene(SceneRecord record) { this.record = record; }
        public string name => record?.name;
        public string path => record?.path;
        public int buildIndex => record?.buildIndex ?? -1;
        public bool isLoaded => record?.loaded ?? false;
        public int handle => record?.handle ?? 0;
        public int rootCount => record?.roots.Count ?? 0;
        public bool IsValid() => record != null && (record.loaded || record == Engine.DontDestroyScene);
        public GameObject[] GetRootGameObjects() => record?.roots.ToArray() ?? new GameObject[0];
        public bool Equals(Scene other) => record == other.record;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.record == b.record;
        public static bool operator !=(Scene a, Scene b) => a.record != b.record;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        internal static void RaiseUnloaded(Scene s) => sceneUnloaded?.Invoke(s);

        public static int sceneCount { get { Engine.EnsureInit(); return Engine.scenes.Count(s => s.loaded); } }
        public static int sceneCountInBuildSettings => Engine.buildScenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(Engine.scenes.Where(s => s.loaded).ElementAt(index));
        public static Scene GetActiveScene() { Engine.EnsureInit(); return new Scene(Engine.activeScene); }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene();
            Engine.activeScene = scene.record;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneByName(string name) { Engine.EnsureInit(); return new Scene(Engine.Loaded(name)); }
        public static Scene GetSceneByPath(string path) => GetSceneByName(path);

        /// <summary>Loads at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.EnsureInit();
            Engine.pendingOps.Add(() => { Engine.LoadSceneNow(sceneName, mode); return true; });
        }
        public static void LoadScene(int buildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(Engine.buildScenes[buildIndex].name, mode);

        /// <summary>Reaches 0.9 on the next frame and activates the scene on the frame after.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.EnsureInit();
            var op = new AsyncOperation();
            Engine.pendingOps.Add(() =>
            {
                if (op.progress < 0.9f) { op.progress = 0.9f; return false; }
                if (!op.allowSceneActivation) return false;
                Engine.LoadSceneNow(sceneName, mode);
                op.Complete();
                return true;
            });
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);
        public static AsyncOperation LoadSceneAsync(int buildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(Engine.buildScenes[buildIndex].name, mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options = UnloadSceneOptions.None)
        {
            if (!scene.IsValid() || scene.record == Engine.DontDestroyScene) return null;
            var op = new AsyncOperation();
            Engine.pendingOps.Add(() => { Engine.UnloadNow(scene.record); op.Complete(); return true; });
            return op;
        }

        public static Scene CreateScene(string sceneName) => CreateScene(sceneName, new CreateSceneParameters(LocalPhysicsMode.None));
        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters)
        {
            Engine.EnsureInit();
            var s = Engine.NewSceneRecord(sceneName);
            s.loaded = true;
            s.localPhysics = parameters.localPhysicsMode.HasFlag(LocalPhysicsMode.Physics2D);
            return new Scene(s);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            Engine.MoveToScene(go, scene.record);
        }
    }
}
