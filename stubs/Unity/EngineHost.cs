// Stand-in for UnityEngine (Unity engine): the host side of the engine, which Unity itself would be. Never called by src/.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Drives the stand-in engine from a test or the example, in place of the Unity player:
    /// <code>
    /// EngineHost.Reset();                                   // fresh world; this thread is the main thread
    /// EngineHost.Prefab("Prefabs/globalListener", () => {   // an asset: no life cycle until instantiated
    ///     var go = new GameObject("globalListener"); go.AddComponent&lt;GlobalListener&gt;(); return go; });
    /// EngineHost.AddResource("Sounds/btn_click", AudioClip.Create("btn_click", 1, 1, 44100, false));
    /// EngineHost.OnSceneLoad("login_scene", () => { /* new GameObject(...), AddComponent, wire fields */ });
    /// SceneManager.LoadScene("login_scene");                // loads at the start of the next frame
    /// EngineHost.Frame();                                   // builder runs, then Awake/OnEnable, Start, Update...
    /// EngineHost.RunUntil(() => GameObject.Find("Canvas/PanelBottom/UIHallPanel") != null);
    /// </code>
    /// One frame runs: pending scene load, Starts, Updates, coroutines, Invokes, FrameTick (DOTween), LateUpdates,
    /// work posted to the main thread's SynchronizationContext, destroys, then OnApplicationQuit if Application.Quit
    /// was called.
    /// </summary>
    public static class EngineHost
    {
        static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>();
        static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();

        /// <summary>Called every frame after the coroutines and Invokes, with Time.deltaTime. Reset keeps subscribers.</summary>
        public static event Action<float> FrameTick;
        internal static void RaiseFrameTick(float dt)
        {
            try { FrameTick?.Invoke(dt); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Whether the game called Application.Quit since the last Reset.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Fresh world on the calling thread, which becomes the main thread (its SynchronizationContext is
        /// the engine's): every object is dropped (== null from now on, no callbacks), resources, scene builders,
        /// coroutines, Invokes, posted work, input, time, the active scene and the Application.logMessageReceived*
        /// subscribers are cleared; PlayerPrefs too unless <paramref name="keepPlayerPrefs"/>.</summary>
        public static void Reset(bool keepPlayerPrefs = false)
        {
            Engine.Clear();
            MainThreadContext.Drop();
            _resources.Clear();
            _sceneBuilders.Clear();
            if (!keepPlayerPrefs) PlayerPrefs.DeleteAll();
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            Application.Reset();
            QuitRequested = false;
            MainThreadContext.Current = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(MainThreadContext.Current);
        }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> simulated seconds.</summary>
        public static void Frame(float deltaTime = 1f / 30f) => Engine.RunFrame(deltaTime);

        public static void Frames(int n, float deltaTime = 1f / 30f) { for (int i = 0; i < n; i++) Frame(deltaTime); }

        /// <summary>Runs frames, sleeping ~2 ms of real time after each so other threads (HTTP, XMPP callbacks) can
        /// progress, until <paramref name="done"/> is true (returns true), or until both <paramref name="maxSeconds"/>
        /// of simulated time and of real time have passed (returns false).</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds = 10f, float deltaTime = 1f / 30f)
        {
            var real = Stopwatch.StartNew();
            float start = Time.time;
            while (!done())
            {
                if (Time.time - start >= maxSeconds && real.Elapsed.TotalSeconds >= maxSeconds) return false;
                Frame(deltaTime);
                Thread.Sleep(2);
            }
            return true;
        }

        /// <summary>Builds a GameObject tree as an ASSET (a prefab: outside the scene, no life cycle, not destroyed by
        /// scene loads) and, if <paramref name="resourcesPath"/> is not null, registers it for Resources.Load.
        /// Instantiate it to get live scene copies.</summary>
        public static GameObject Prefab(string resourcesPath, Func<GameObject> build)
        {
            bool was = Engine.assetMode;
            Engine.assetMode = true;
            GameObject go;
            try { go = build(); }
            finally { Engine.assetMode = was; }
            if (resourcesPath != null) AddResource(resourcesPath, go);
            return go;
        }

        /// <summary>Registers an asset (a sprite, an audio clip, a prefab...) under a Resources path (no extension).</summary>
        public static void AddResource(string path, Object asset) => _resources[path] = asset;
        internal static Object GetResource(string path) => _resources.TryGetValue(path, out var o) ? o : null;

        /// <summary>Builds scene objects with the life cycle held back: Awake/OnEnable of everything created inside
        /// run after <paramref name="build"/> returns (as when Unity loads a scene with inspector-wired fields).</summary>
        public static void Build(Action build)
        {
            Engine.deferDepth++;
            try { build(); }
            finally { Engine.deferDepth--; }
            if (Engine.deferDepth > 0) return;
            foreach (var go in Engine.sceneObjects.ToArray())
                if (go.transform._parent == null) Engine.Refresh(go);
        }

        /// <summary>Registers the builder that creates a scene's objects when SceneManager loads <paramref name="scene"/>
        /// (run inside Build). Loading a scene with no builder gives an empty scene of that name.</summary>
        public static void OnSceneLoad(string scene, Action build) => _sceneBuilders[scene] = build;
        internal static Action GetSceneBuilder(string scene) => _sceneBuilders.TryGetValue(scene, out var b) ? b : null;

        /// <summary>The key goes down in the next frame: Input.GetKeyDown and Input.GetKey are true during that frame.</summary>
        public static void PressKey(KeyCode key) => Input._nextKeys.Add(key);

        /// <summary>The touches Input reports during the next frame (touchCount, GetTouch, touches).</summary>
        public static void SetTouches(params Touch[] touches) => Input._nextTouches = touches;

        /// <summary>The player closes the app: OnApplicationQuit on every behaviour, then everything is destroyed
        /// (OnDisable/OnDestroy), as Unity does when it quits.</summary>
        public static void Quit()
        {
            Engine.RunQuit();
            foreach (var go in Engine.sceneObjects.ToArray())
                if (!go._destroyed && go.transform._parent == null) Engine.DestroyNow(go);
        }
    }
}
