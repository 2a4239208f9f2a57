using System;

namespace Desynched.Time
{
    /// <summary>
    /// Something an object did at a tick, with the callbacks that take it back (Undo, OnRewind),
    /// play it again (OnReplay) or react when its target is erased (OnTargetUndo). Tick and
    /// Instigator are set when it is registered. Actions sort by tick.
    /// </summary>
    public class TimeAction : IComparable<TimeAction>
    {
        public int Tick;
        public ITimeObject Instigator;
        public readonly ITimeObject Target;
        public readonly object Context;
        public readonly Action<TimeActionArgs> Undo;
        public readonly Action<TimeActionArgs> OnRewind;
        public readonly Action<TimeActionArgs> OnReplay;
        public readonly Action OnTargetUndo;

        public TimeAction(Action<TimeActionArgs> undo, Action<TimeActionArgs> onRewind = null, Action<TimeActionArgs> onReplay = null,
            object context = null, ITimeObject target = null, Action onTargetUndo = null)
        {
            Undo = undo;
            OnRewind = onRewind;
            OnReplay = onReplay;
            Context = context;
            Target = target;
            OnTargetUndo = onTargetUndo;
        }

        public int CompareTo(TimeAction other) => Tick.CompareTo(other.Tick);
    }

    /// <summary>
    /// What a time action's callback is told: the timeline it runs in, why it runs and on what.
    /// </summary>
    public struct TimeActionArgs
    {
        public TimeMode TimeMode;
        public TimeActionMode TimeActionMode;
        public TimeActionTarget TimeActionTarget;

        public override string ToString() => $"{TimeMode}/{TimeActionMode}/{TimeActionTarget}";
    }
}
