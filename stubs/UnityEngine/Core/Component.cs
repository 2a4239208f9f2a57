// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (coroutines, messages).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        internal override bool IsAlive => !_destroyed && _gameObject is not null && !_gameObject._destroyed;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        /// <summary>Hook for stand-in components: runs once when the component is attached to its object.</summary>
        internal virtual void OnAttached() { }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => _gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; Engine.RefreshActivation(gameObject, this); }
        }
        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awoken, _started, _enabledCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => Coroutines.Start(this, InvokeLater(methodName, time, repeatRate));
        public void CancelInvoke() => Coroutines.StopAll(this, invokesOnly: true);
        IEnumerator InvokeLater(string methodName, float time, float repeat)
        {
            yield return new WaitForSeconds(time);
            do
            {
                Engine.SendMessage(this, methodName, null);
                if (repeat >= 0f) yield return new WaitForSeconds(repeat);
            } while (repeat >= 0f);
        }

        public static void print(object message) => Debug.Log(message);
    }
}
