// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent listener lists.
// Listeners are kept in a plain list; Instantiate re-binds listeners on prefab components to the clone's (see Remap).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase : IInstantiateRemap
    {
        internal List<Delegate> _calls = new List<Delegate>();

        protected void AddCall(Delegate call) { if (call != null) _calls.Add(call); }
        protected void RemoveCall(Delegate call) { _calls.RemoveAll(c => c.Equals(call)); }
        protected Delegate[] Calls() { return _calls.ToArray(); }

        public void RemoveAllListeners() { _calls.Clear(); }

        /// <summary>A copy of this event for a clone: listeners bound to an Object are bound to map(Object).</summary>
        public object Remap(Func<UnityEngine.Object, UnityEngine.Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var call in _calls)
            {
                var mapped = call.Target is UnityEngine.Object o ? map(o) : null;
                copy._calls.Add((object)mapped == null || ReferenceEquals(mapped, call.Target)
                    ? call : Delegate.CreateDelegate(call.GetType(), mapped, call.Method));
            }
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { foreach (UnityAction call in Calls()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls()) call(arg0); }
    }
}
