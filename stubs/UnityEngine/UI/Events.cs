// Stand-in for the Unity engine: UnityEvent and UnityAction. Only runtime listeners (AddListener)
// exist; they are not serialized, so a clone made by Instantiate starts with an empty event.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> _calls = new();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] readonly List<UnityAction<T0>> _calls = new();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var c in _calls.ToArray()) c(arg0); }
    }
}
