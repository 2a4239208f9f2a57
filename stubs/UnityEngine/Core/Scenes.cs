// Stand-in for the Unity engine: scenes, SceneManager and AsyncOperation.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { Physics2D = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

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
        public bool isLoaded => record?.loaded ?? false;
        public int handle => record?.handle ?? 0;
        public bool IsValid() => record != null && (record.loaded || record == Engine.DontDestroyScene);
        public bool Equals(Scene other) => record == other.record;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);

        public static Scene GetActiveScene() { Engine.EnsureInit(); return new Scene(Engine.activeScene); }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.activeScene = scene.record;
            return true;
        }
        public static Scene GetSceneByName(string name) { Engine.EnsureInit(); return new Scene(Engine.Loaded(name)); }
        /// <summary>
        /// The path is looked up as a scene name here, whereas Unity matches it against the scene's
        /// asset path.
        /// </summary>
        public static Scene GetSceneByPath(string path) => GetSceneByName(path);

        /// <summary>Loads at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.EnsureInit();
            Engine.pendingOps.Add(() => { Engine.LoadSceneNow(sceneName, mode); return true; });
        }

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

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        /// <summary>
        /// The options are dropped here, whereas Unity uses UnloadAllEmbeddedSceneObjects to also
        /// unload objects embedded in the scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options = UnloadSceneOptions.None)
        {
            if (!scene.IsValid() || scene.record == Engine.DontDestroyScene) return null;
            var op = new AsyncOperation();
            Engine.pendingOps.Add(() => { Engine.UnloadNow(scene.record); op.Complete(); return true; });
            return op;
        }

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
