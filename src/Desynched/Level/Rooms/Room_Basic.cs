/*
 * A room with no objective that counts as finished as soon as it is initialized, whether or not it
 * was already cleared.
 */
using UnityEngine;
using Mirror;

namespace Desynched.Level.Rooms
{
    public class Room_Basic : Room
    {
        public override void Initialize(bool alreadyCleared)
        {
            base.Initialize(alreadyCleared);
            
            Finished = true;
        }
    }
}
