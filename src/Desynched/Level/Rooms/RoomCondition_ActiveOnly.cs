/*
 * Passes a time-mode event on to its UnityEvent listeners only while the Room on the same
 * GameObject is not yet finished; later calls are dropped.
 */
using Desynched.Time;
using UnityEngine;
using UnityEngine.Events;

namespace Desynched.Level.Rooms
{
    public class RoomCondition_ActiveOnly : MonoBehaviour
    {
        private Room _room;
        public UnityEvent<TimeMode> Event;

        private void Awake()
        {
            _room = GetComponent<Room>();
        }

        public void InvokeEvent(TimeMode timeMode)
        {
            if (_room.Finished)
            {
                return;
            }
            
            Event?.Invoke(timeMode);
        }
    }
}
