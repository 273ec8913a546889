// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are built by the host's registered builders.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        readonly string _name;
        readonly int _handle;
        internal Scene(string name, int handle) { _name = name; _handle = handle; }
        public string name => _name;
        public bool isLoaded => _handle != 0 && _handle == SceneManager._active._handle;
        public bool IsValid() => _handle != 0;
        public bool Equals(Scene o) => _handle == o._handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => _handle;
        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;
        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static Scene _active;
        static int _handles;
        static string _pending;
        static AsyncOperation _pendingOp;

        internal static void Reset() { _active = default; _pending = null; _pendingOp = null; }

        public static Scene GetActiveScene() => _active;
        /// <summary>
        /// Only the active scene is checked here, whereas Unity searches every loaded scene; a miss
        /// gives an invalid default Scene in both.
        /// </summary>
        public static Scene GetSceneByName(string name) => _active.name == name ? _active : default;

        /// <summary>The scene is loaded at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) { _pending = sceneName; _pendingOp = null; }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            _pending = sceneName;
            // Progress is set to 0.9 at once, whereas Unity's climbs from 0 while the scene loads.
            _pendingOp = new AsyncOperation { _progress = 0.9f };
            return _pendingOp;
        }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad, makes the scene active and runs its builder.</summary>
        internal static void ProcessPendingLoad()
        {
            if (_pending == null || (_pendingOp != null && !_pendingOp.allowSceneActivation)) return;
            string name = _pending;
            var op = _pendingOp;
            _pending = null;
            _pendingOp = null;
            foreach (var go in Engine.sceneObjects.ToArray())
                if (!go._destroyed && go.transform._parent == null && !go._dontDestroyOnLoad) Engine.DestroyNow(go);
            _active = new Scene(name, ++_handles);
            var build = EngineHost.GetSceneBuilder(name);
            if (build == null) Debug.LogWarning($"Scene '{name}' has no builder registered: it is empty.");
            else EngineHost.Build(build);
            op?.Complete();
        }
    }
}
