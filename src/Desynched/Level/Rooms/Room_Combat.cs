/*
 * A combat room whose start runs the enemy wave spawner on the same object with OnRoomEnd as its
 * callback, so clearing the last wave ends the room.
 */
using Mirror;
using UnityEngine;

namespace Desynched.Level.Rooms
{
    [RequireComponent(typeof(EnemyWaveSpawner))]
    public class Room_Combat : Room
    {
        protected EnemyWaveSpawner WaveSpawner;
        
        protected override void Awake()
        {
            base.Awake();
            TryGetComponent(out WaveSpawner);
        }

        protected override void OnRoomStart()
        {
            base.OnRoomStart();
            
            // if room start automatically start wave spawner
            WaveSpawner.Initialize(RoomBounds, OnRoomEnd);
        }
    }
}
