// Stand-in for UnityEngine (Unity engine): Object with Unity's null semantics, Instantiate (deep clone of a GameObject
// tree with reference remapping), Destroy, DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A value inside a component field that refers to Objects and must follow them when the field is copied
    /// by Instantiate (e.g. a UnityEvent's persistent listeners). <c>map</c> returns the clone's counterpart of an
    /// Object inside the cloned hierarchy, else the Object itself.</summary>
    public interface IInstantiateRemap
    {
        object Remap(Func<Object, Object> map);
    }

    public class Object
    {
        static int _nextId;
        readonly int _id = System.Threading.Interlocked.Increment(ref _nextId);
        internal bool _destroyed;
        string _name = "";

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _id;
        /// <summary>
        /// The type part uses the short name here, e.g. "Cube (GameObject)". Unity prints the full
        /// name, e.g. "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";
        /// <summary>Identity (so engine lists stay exact); a destroyed object also equals null, as in Unity.</summary>
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && _destroyed);
        public override int GetHashCode() => _id;

        static bool IsNull(Object o) => (object)o == null || o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Engine.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Engine.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Engine.Clone(original, parent, false, position, rotation);

        /// <summary>Destroyed at the end of the frame (after <paramref name="t"/> seconds): it compares == null from then.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            if (t > 0) Engine.delayedDestroys.Add((obj, Time.time + t));
            else Engine.pendingDestroys.Add(obj);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in Engine.sceneObjects)
            {
                if (!go.activeInHierarchy || go._destroyed) continue;
                if (go is T t) return t;
                foreach (var c in go._components)
                    if (c is T tc && (!(c is Behaviour b) || b.enabled)) return tc;
            }
            return null;
        }
    }

    internal static partial class Engine
    {
        /// <summary>Unity's Instantiate: copy the hierarchy, then the serialized fields (references into the copy
        /// remapped), then run the life cycle of the copy.</summary>
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, o => o);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            deferDepth++;
            GameObject clone;
            try
            {
                clone = CloneTree(srcGo, map, pairs);
                Func<Object, Object> remap = o => (object)o != null && map.TryGetValue(o, out var c) ? c : o;
                foreach (var (src, dst) in pairs) CopyFields(src, dst, remap);
                clone.name = srcGo.name + "(Clone)";
                Transform t = clone.transform;
                if (parent != null) t.SetParent(parent, worldStays);
                if (pos.HasValue) t.position = pos.Value;
                if (rot.HasValue) t.rotation = rot.Value;
            }
            finally { deferDepth--; }
            Refresh(clone);
            return original is Component ? map[original] : clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src._components[0].GetType() == typeof(RectTransform));
            go._activeSelf = src._activeSelf;
            map[src] = go;
            Transform st = src.transform, dt = go.transform;
            map[st] = dt;
            dt.CopyFrom(st);
            foreach (var c in src._components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (Transform child in st._children.ToArray())
            {
                var cgo = CloneTree(child.gameObject, map, pairs);
                cgo.transform.AttachTo(dt);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> _fieldCache = new();

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, const, readonly or [NonSerialized],
        /// declared below the engine's own base classes.</summary>
        static FieldInfo[] SerializedFields(Type type)
        {
            lock (_fieldCache)
            {
                if (_fieldCache.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                    && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
                            && IsSerializableType(f.FieldType))
                            list.Add(f);
                return _fieldCache[type] = list.ToArray();
            }
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(IInstantiateRemap).IsAssignableFrom(t)) return true;
            // Arrays and lists are checked by their element type alone, so a List<int[]> or an
            // array of List<string> is copied by Instantiate here. Unity does not serialize nested
            // containers, so in Unity such fields are not copied.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object src, object dst, Func<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst)._enabled = sb._enabled;
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object v, Func<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map(o);
                case IInstantiateRemap r: return r.Remap(map);
                case string _: return v;
                case Array a:
                    {
                        var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                        return na;
                    }
                case IList l when v.GetType().IsGenericType:
                    {
                        var nl = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var e in l) nl.Add(CopyValue(e, map));
                        return nl;
                    }
            }
            Type t = v.GetType();
            if (t.IsValueType) return v;
            var copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
