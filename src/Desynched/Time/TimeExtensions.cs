using System.Collections.Generic;
using UnityEngine;

namespace Desynched.Time
{
    public static class TimeExtensions
    {
        /// <summary>
        /// Registers the action as done by this object at its current tick.
        /// </summary>
        public static bool TryRegisterTimeAction(this ITimeObject tObj, TimeAction timeAction, bool alwaysRegister = false)
        {
            timeAction.Tick = tObj.CurrentTick;
            timeAction.Instigator = tObj;
            return TimeManager.TryRegisterTimeAction(tObj, timeAction, alwaysRegister);
        }

        public static bool CanRegisterTimeAction(this ITimeObject tObj, TimeAction timeAction)
        {
            timeAction.Tick = tObj.CurrentTick;
            timeAction.Instigator = tObj;
            return TimeManager.CanRegisterTimeAction(tObj, timeAction);
        }

        /// <summary>
        /// Inserts after every item that does not sort after the new one, so equal items keep
        /// their order of insertion.
        /// </summary>
        public static void AddSorted<T>(this List<T> list, T item)
        {
            var comparer = Comparer<T>.Default;
            int i = list.Count;
            while (i > 0 && comparer.Compare(list[i - 1], item) > 0) i--;
            list.Insert(i, item);
        }

        /// <summary>
        /// A copy of the desync material (Resources "Materials/DesyncMat") for the object's
        /// renderers, so its shader values (desync effect, seed, hit effect) are its own.
        /// </summary>
        public static Material GetDesyncMaterial(this GameObject gameObject) => Object.Instantiate(Resources.Load<Material>("Materials/DesyncMat"));
    }
}

namespace Desynched.ExtensionMethods
{
    public static class ComponentExtensions
    {
        /// <summary>
        /// Adds a component of toCopy's type and gives it toCopy's serialized values.
        /// </summary>
        public static T AddComponent<T>(this GameObject gameObject, T toCopy) where T : Component
        {
            var copy = (T)gameObject.AddComponent(toCopy.GetType());
            JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(toCopy), copy);
            return copy;
        }
    }
}
