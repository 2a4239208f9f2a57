/*
 * Keeps a static registry of one active spawn point per type, which lookups read to pick where a
 * player appears. A request for a player-specific point falls back to the Both entry when none is
 * registered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Desynched.Player
{
    public class PlayerSpawnPoint : MonoBehaviour
    {
        [SerializeField] SpawnPointType _spawnPointType;
        public enum SpawnPointType { Both, Player1, Player2} 

        public SpawnPointType Type { get => _spawnPointType; }
        static Dictionary<SpawnPointType, PlayerSpawnPoint> ActiveSpawnPoints = new Dictionary<SpawnPointType, PlayerSpawnPoint>();

        
        /// <summary>
        /// Activating replaces any earlier point of the same type. Deactivating removes the entry
        /// only if this point is the registered one.
        /// </summary>
        public void SetSpawnPointActive(bool active)
        {
            if(active)
            {
                ActiveSpawnPoints[_spawnPointType] = this;
                return;
            }

            if(ActiveSpawnPoints.TryGetValue(_spawnPointType, out PlayerSpawnPoint playerSpawnPoint) && playerSpawnPoint == this)
            {
                ActiveSpawnPoints.Remove(_spawnPointType);
            }
        }

        public static bool TryGetSpawnPoint(SpawnPointType type, out PlayerSpawnPoint playerSpawnPoint)
        {
            return ActiveSpawnPoints.TryGetValue(type, out playerSpawnPoint) || ActiveSpawnPoints.TryGetValue(SpawnPointType.Both, out playerSpawnPoint);
        }
    }
}
