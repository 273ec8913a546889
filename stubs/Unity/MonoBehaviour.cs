// Stand-in for UnityEngine (Unity engine): MonoBehaviour (coroutines, Invoke) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _isOn;
        public bool useGUILayout = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine._done = true; }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Engine.coroutines) if (c._owner == this && c._root == routine) c._done = true;
        }
        public void StopAllCoroutines()
        {
            foreach (var c in Engine.coroutines) if (c._owner == this) c._done = true;
        }

        /// <summary>Calls the method <paramref name="methodName"/> of this behaviour after <paramref name="time"/> seconds.</summary>
        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.PendingInvoke { target = this, method = methodName, at = Time.time + time });
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName);
        public bool IsInvoking() => Engine.invokes.Exists(i => i.target == this);
        public bool IsInvoking(string methodName) => Engine.invokes.Exists(i => i.target == this && i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool _isDone;
        internal float _progress;
        public bool isDone => _isDone;
        public float progress => _isDone ? 1f : _progress;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            _isDone = true;
            _progress = 1f;
            completed?.Invoke(this);
        }
    }

    /// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside it) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _wait;
        float _resumeAt;
        int _frame;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; _root = routine; _stack.Push(routine); }

        internal bool Ready()
        {
            switch (_wait)
            {
                case WaitForSeconds _: return Time.time >= _resumeAt;
                case Coroutine c: return c._done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction y: return !y.keepWaiting;
                // A yielded WaitForEndOfFrame lands in this default case, so the coroutine resumes
                // only in a later frame. Unity resumes it at the end of the same frame, after
                // rendering.
                default: return _frame != Time.frameCount;
            }
        }

        internal void Step()
        {
            while (!_done)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); _done = true; return; }
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) _done = true;
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator nested && !(cur is CustomYieldInstruction)) { _stack.Push(nested); continue; }
                _wait = cur;
                _frame = Time.frameCount;
                if (cur is WaitForSeconds w) _resumeAt = Time.time + w._seconds;
                return;
            }
        }
    }
}
