/*
 * A room that other code finishes by calling FinishRoom, which ends it unless Finished is already
 * set.
 */
using UnityEngine;
using Mirror;

namespace Desynched.Level.Rooms
{
    public class Room_Conditional : Room
    {
        public void FinishRoom()
        {
            if (Finished)
            {
                return;
            }
            
            OnRoomEnd();
        }
    }
}
