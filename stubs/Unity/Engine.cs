// Stand-in for UnityEngine (Unity engine): the engine's inner state: life cycle of MonoBehaviours, the frame loop,
// destroys, coroutines, invokes, and the main thread's SynchronizationContext.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static partial class Engine
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<(Object obj, float at)> delayedDestroys = new List<(Object, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static int deferDepth;
        internal static bool assetMode;
        internal static bool quitPending;

        internal class PendingInvoke { public MonoBehaviour target; public string method; public float at; }

        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name)
        {
            lock (_methods)
            {
                if (_methods.TryGetValue((type, name), out var m)) return m;
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethod) { m = mi; break; }
                return _methods[(type, name)] = m;
            }
        }

        /// <summary>Sends a message (Awake, Start, Update...) like Unity: a throwing script is logged, the loop goes on.
        /// A Start that returns IEnumerator runs as a coroutine.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            var m = FindMethod(mb.GetType(), message);
            if (m == null) return;
            try
            {
                object r = m.Invoke(mb, null);
                // Here any message whose method returns IEnumerator is started as a coroutine,
                // Awake and Update included; Unity lets Start be a coroutine but not Awake or
                // Update.
                if (r is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        /// <summary>Brings one behaviour's state in line with its object: Awake once the object is active, then
        /// OnEnable/OnDisable as "enabled and active" changes. Deactivating the object stops its coroutines.</summary>
        internal static void Sync(MonoBehaviour mb)
        {
            GameObject go = mb._gameObject;
            if (mb._destroyed || go._asset || deferDepth > 0) return;
            bool active = go.activeInHierarchy;
            if (active && !mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake");
                if (mb._destroyed) return;
                active = go.activeInHierarchy;
            }
            bool on = active && mb._enabled;
            if (on && !mb._isOn) { mb._isOn = true; Send(mb, "OnEnable"); }
            else if (!on && mb._isOn)
            {
                mb._isOn = false;
                Send(mb, "OnDisable");
                if (!go.activeInHierarchy) foreach (var c in coroutines) if (c._owner == mb) c._done = true;
            }
        }

        /// <summary>Sync of every behaviour in the object's hierarchy (after SetActive, SetParent, Instantiate, a build).</summary>
        internal static void Refresh(GameObject go)
        {
            if (go._asset || go._destroyed || deferDepth > 0) return;
            foreach (var c in go._components.ToArray()) if (c is MonoBehaviour mb) Sync(mb);
            foreach (var t in go.transform._children.ToArray()) Refresh(t.gameObject);
        }

        internal static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in sceneObjects.ToArray())
                if (!go._destroyed) foreach (var c in go._components) if (c is MonoBehaviour mb && !mb._destroyed) list.Add(mb);
            return list;
        }

        /// <summary>Unity's destruction: OnDisable of enabled behaviours, OnDestroy of awoken ones, the whole subtree.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                void Walk(GameObject g) { tree.Add(g); foreach (var t in g.transform._children.ToArray()) Walk(t.gameObject); }
                Walk(go);
                foreach (var g in tree) foreach (var c in g._components.ToArray())
                        if (c is MonoBehaviour mb && mb._isOn) { mb._isOn = false; Send(mb, "OnDisable"); }
                foreach (var g in tree) foreach (var c in g._components.ToArray())
                        if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed) Send(mb, "OnDestroy");
                foreach (var g in tree)
                {
                    g._destroyed = true;
                    foreach (var c in g._components) Forget(c);
                    sceneObjects.Remove(g);
                }
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component."); return; }
                if (c is MonoBehaviour mb)
                {
                    if (mb._isOn) { mb._isOn = false; Send(mb, "OnDisable"); }
                    if (mb._awoken) Send(mb, "OnDestroy");
                }
                Forget(c);
                c._gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void Forget(Component c)
        {
            c._destroyed = true;
            if (!(c is MonoBehaviour mb)) return;
            foreach (var co in coroutines) if (co._owner == mb) co._done = true;
            invokes.RemoveAll(i => i.target == mb);
        }

        /// <summary>Runs every live behaviour's <paramref name="message"/>, for those enabled on active objects.</summary>
        static void ForEachOn(string message, Func<MonoBehaviour, bool> filter = null)
        {
            foreach (var mb in LiveBehaviours())
                if (mb._isOn && !mb._destroyed && (filter == null || filter(mb))) Send(mb, message);
        }

        internal static void RunFrame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            Input.BeginFrame();

            SceneManagement.SceneManager.ProcessPendingLoad();

            foreach (var mb in LiveBehaviours())
                if (mb._isOn && !mb._started && !mb._destroyed) { mb._started = true; Send(mb, "Start"); }
            // This stub's frame sends only Start, Update and LateUpdate; Unity also calls
            // FixedUpdate on its fixed time step, which no behaviour receives here.
            ForEachOn("Update", mb => mb._started);

            foreach (var c in coroutines.ToArray())
            {
                if (c._done) continue;
                if (c._owner._destroyed || !c._owner.gameObject.activeInHierarchy) { c._done = true; continue; }
                if (c.Ready()) c.Step();
            }
            coroutines.RemoveAll(c => c._done);

            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > Time.time || !invokes.Remove(inv) || inv.target._destroyed) continue;
                var m = FindMethod(inv.target.GetType(), inv.method);
                if (m == null) { Debug.LogError($"Trying to Invoke method: {inv.target.GetType().Name}.{inv.method} couldn't be called."); continue; }
                try { m.Invoke(inv.target, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }

            EngineHost.RaiseFrameTick(Time.deltaTime);

            ForEachOn("LateUpdate", mb => mb._started);

            MainThreadContext.RunPosted();

            foreach (var d in delayedDestroys.ToArray())
                if (d.at <= Time.time) { delayedDestroys.Remove(d); pendingDestroys.Add(d.obj); }
            while (pendingDestroys.Count > 0)
            {
                var batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (var o in batch) DestroyNow(o);
            }

            if (quitPending) RunQuit();
            Input.EndFrame();
        }

        internal static void RunQuit()
        {
            quitPending = false;
            foreach (var mb in LiveBehaviours()) if (mb._awoken) Send(mb, "OnApplicationQuit");
        }

        /// <summary>Fresh world: every live object is dropped (it compares == null from now on), without callbacks.</summary>
        internal static void Clear()
        {
            foreach (var go in sceneObjects)
            {
                go._destroyed = true;
                foreach (var c in go._components) c._destroyed = true;
            }
            sceneObjects.Clear();
            pendingDestroys.Clear();
            delayedDestroys.Clear();
            coroutines.Clear();
            invokes.Clear();
            deferDepth = 0;
            assetMode = false;
            quitPending = false;
        }
    }

    /// <summary>The main thread's SynchronizationContext, as Unity sets one: Post queues the work for the frame loop;
    /// Send from another thread queues it and waits for the loop to run it; Send on the main thread runs it at once.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        internal static MainThreadContext Current;
        static readonly Queue<(SendOrPostCallback d, object state, ManualResetEventSlim done)> _queue = new();
        internal readonly Thread _thread = Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state) { lock (_queue) _queue.Enqueue((d, state, null)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _thread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            lock (_queue) _queue.Enqueue((d, state, done));
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        internal static void RunPosted()
        {
            int n;
            lock (_queue) n = _queue.Count;
            for (int i = 0; i < n; i++)
            {
                (SendOrPostCallback d, object state, ManualResetEventSlim done) w;
                lock (_queue) w = _queue.Dequeue();
                try { w.d(w.state); }
                catch (Exception e) { Debug.LogException(e); }
                finally { w.done?.Set(); }
            }
        }

        internal static void Drop()
        {
            lock (_queue)
                while (_queue.Count > 0) _queue.Dequeue().done?.Set();
        }
    }
}
