/*
 * Spawns a room's enemies wave by wave on the server and reports when all waves are done.
 * Initialize starts the first wave. SpawnEnemy places each enemy at the next spawn point, spawns
 * it over the network and counts it. OnEnemyDeath lowers the count and starts the next wave when
 * the count reaches zero. Once the wave index reaches the wave count, the callback passed to
 * Initialize fires.
 */
using System;
using System.Collections.Generic;
using Desynched.AI;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using Action = System.Action;

namespace Desynched.Level.Rooms
{
    [Serializable]
    public struct EnemyWave
    {
        public StateController[] enemies;

        public override string ToString()
        {
            return "Wave";
        }
    }
    
    public class EnemyWaveSpawner : MonoBehaviour
    {
        [SerializeField] private List<EnemyWave> _waves;
        [SerializeField] private List<Vector2> _enemySpawnPoints = new List<Vector2>();

        /// <summary>
        /// Starts at -1, so the first SpawnWave moves it to wave 0.
        /// </summary>
        [SerializeField, ReadOnly] private int _currentWaveIndex = -1;
        [SerializeField, ReadOnly] private int _currentWaveEnemyCount;
        private int _currentSpawnPointIndex = -1;

        private Bounds RoomBounds;
        private event Action OnAllWavesCleared;
        
        public void Initialize(Bounds roomBounds, Action onAllWavesCleared)
        {
            RoomBounds = roomBounds;
            OnAllWavesCleared += onAllWavesCleared;
            
            SpawnWave();
        }
        
        private void SpawnWave()
        {
            ++_currentWaveIndex;
            // Example with two waves: indexes 0 and 1 spawn, and the third call reaches 2 and
            // fires the cleared callback; with no waves, Initialize fires it at once.
            if (_currentWaveIndex == _waves.Count)
            {
                OnAllWavesCleared?.Invoke();
                return;
            }
            
            foreach (var enemyPrefab in _waves[_currentWaveIndex].enemies)
            {
                SpawnEnemy(enemyPrefab);
            }
            
            // if someone could manage to not spawn a single enemy in the entire wave, call this function again to spawn the next wave
            if (_currentWaveEnemyCount == 0)
            {
                SpawnWave();
            }
        }
        
        /// <summary>
        /// Deaths reported with false are ignored and do not count toward clearing the wave.
        /// </summary>
        private void OnEnemyDeath(bool died)
        {
            if (!died)
            {
                return;
            }
            
            --_currentWaveEnemyCount;
            
            if (_currentWaveEnemyCount == 0)
            {
                SpawnWave();
            }
        }
        
        
        private void SpawnEnemy(StateController enemyPrefab)
        {
            // Spawn points are used in turn across waves, e.g. with three points the order is 0,
            // 1, 2, 0; an empty list makes the modulo throw.
            _currentSpawnPointIndex = (_currentSpawnPointIndex + 1) % _enemySpawnPoints.Count;
            var spawnPosition = _enemySpawnPoints[_currentSpawnPointIndex];
            
            var enemy = Instantiate(enemyPrefab.gameObject, transform);
            enemy.transform.position = spawnPosition;
            NetworkServer.Spawn(enemy);

            enemy.GetComponent<StateController>().OnPawnDeath += OnEnemyDeath;
            
            _currentWaveEnemyCount++;
        }
        
        private bool GetRandomNavMeshPoint(out Vector2 result)
        {
            result = Vector2.zero;

            // Tries up to 30 random points in the room bounds and accepts the first one that lies
            // within 1 unit of the NavMesh.
            for (int i = 0; i < 30; i++)
            {
                if (NavMesh.SamplePosition(GetRandomPointInBounds(RoomBounds), out NavMeshHit hit, 1f, NavMesh.AllAreas))
                {
                    result = hit.position;
                    return true;
                }
            }

            return false;
        }
        
        private Vector2 GetRandomPointInBounds(Bounds bounds)
        {
            return new Vector2(
                UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
                UnityEngine.Random.Range(bounds.min.y, bounds.max.y)
                );
        }
    }
}
