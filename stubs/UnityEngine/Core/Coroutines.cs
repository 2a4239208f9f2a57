// Stand-in for the Unity engine: coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new();
        internal object waitingFor;
        internal float resumeAt;
        internal int lastStepFrame = -1;
        internal bool finished, isInvoke;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float _until;
        public WaitForSecondsRealtime(float time) { _until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    internal static class Coroutines
    {
        internal enum Phase { FixedUpdate, Update, EndOfFrame }
        static readonly List<Coroutine> _running = new();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, isInvoke = routine.GetType().Name.Contains("InvokeLater") };
            co.stack.Push(routine);
            _running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co) { if (co != null && co.owner == owner) Finish(co); }
        internal static void StopAll(MonoBehaviour owner, bool invokesOnly = false)
        {
            foreach (var co in _running.ToArray()) if (co.owner == owner && (!invokesOnly || co.isInvoke)) Finish(co);
        }
        internal static void Clear() => _running.Clear();

        static void Finish(Coroutine co)
        {
            co.finished = true;
            _running.Remove(co);
        }

        /// <summary>Runs the coroutine until its next yield.</summary>
        static void Step(Coroutine co)
        {
            co.lastStepFrame = Time.frameCount;
            co.waitingFor = null;
            while (!co.finished)
            {
                if (co.stack.Count == 0) { Finish(co); return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Finish(co);
                    return;
                }
                if (co.finished) return;
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                switch (y)
                {
                    case IEnumerator nested when y is not CustomYieldInstruction:
                        co.stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        co.resumeAt = Time.time + w.seconds;
                        break;
                }
                co.waitingFor = y ?? NextFrame;
                return;
            }
        }

        static readonly object NextFrame = new();

        internal static void Resume(Phase phase)
        {
            foreach (var co in _running.ToArray())
            {
                if (co.finished) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                bool ready = co.waitingFor switch
                {
                    WaitForFixedUpdate => phase == Phase.FixedUpdate,
                    WaitForEndOfFrame => phase == Phase.EndOfFrame,
                    _ when phase != Phase.Update || co.lastStepFrame >= Time.frameCount => false,
                    WaitForSeconds => Time.time >= co.resumeAt,
                    CustomYieldInstruction c => !c.keepWaiting,
                    AsyncOperation op => op.isDone,
                    Coroutine other => other.finished,
                    _ => true,
                };
                if (ready) Step(co);
            }
        }
    }
}
