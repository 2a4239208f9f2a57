using Desynched.Time;
using UnityEngine;
using UnityEngine.Events;

namespace Desynched.Puzzles
{
    /// <summary>
    /// Counts synched and desynched changes separately and raises OnConditionMet for each time mode
    /// once the count reaches ValueToReach.
    /// </summary>
    public class Puzzle_ValueCondition : MonoBehaviour
    {
        public int ValueToReach;
        public InvokeMode _InvokeMode;
        public enum InvokeMode
        {
            OncePerTime,
            Unlimited,
        }
        
        public bool AllowDesynchedActions;
        public UnityEvent<TimeMode> OnConditionMet;
        
        private bool _eventInvoked_Synched;
        private bool _eventInvoked_Desynched;
        
        private int _currentValue_Synched;
        private int _currentValue_Desynched;
        
        public void IncreaseValueByOne(TimeMode timeMode)
        {
            ChangeValue(timeMode, 1);
        }
        
        public void DecreaseValueByOne(TimeMode timeMode)
        {
            ChangeValue(timeMode, -1);
        }

        public void ChangeValue(TimeMode timeMode, int amount)
        {
            if (timeMode == TimeMode.Desynch)
            {
                // Desynched changes are dropped entirely unless they are allowed.
                if (!AllowDesynchedActions)
                    return;
                
                _currentValue_Desynched += amount;
            }
            else
            {
                _currentValue_Synched += amount;
            }
            
            CheckIfValueReached(timeMode);
        }

        private void CheckIfValueReached(TimeMode timeMode)
        {
            // Only the changed mode's value is checked. Values at or above the target fire the
            // event; in OncePerTime mode the flags are never cleared, so the event fires at most
            // once per mode.
            if (timeMode == TimeMode.Desynch && _currentValue_Desynched >= ValueToReach)
            {
                // In Unlimited mode, every change of this mode's value that leaves it at or above
                // the target fires the event again, including decreases.
                if (_InvokeMode == InvokeMode.Unlimited || !_eventInvoked_Desynched)
                {
                    OnConditionMet?.Invoke(TimeMode.Desynch);
                    _eventInvoked_Desynched = true;
                }
            }
            
            if (timeMode != TimeMode.Desynch && _currentValue_Synched >= ValueToReach)
            {
                if (_InvokeMode == InvokeMode.Unlimited || !_eventInvoked_Synched)
                {
                    OnConditionMet?.Invoke(TimeMode.Synch);
                    _eventInvoked_Synched = true;
                }
            }
        }
    }
}
