/*
 * Spawns enemy prefabs over the network at a random child of spawnPointParent. A client sends only
 * the prefab name through a command. The server finds that name among NetworkManager's registered
 * spawn prefabs, then instantiates and spawns the prefab.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class EnemySpawner : NetworkBehaviour
{
    public List<GameObject> spawnPoints = new List<GameObject>();
    public Transform spawnPointParent;

    private void Awake()
    {
        for (int i = 0; i < spawnPointParent.childCount; i++)
        {
            spawnPoints.Add(spawnPointParent.GetChild(i).gameObject);
        }
    }

    [Server]
    public void ServerSpawnEnemy(GameObject prefab)
    {
        // Integer Random.Range excludes its maximum, so with 4 points the index is 0 to 3.
        int index = Random.Range(0, spawnPoints.Count);
        GameObject spawnPoint = spawnPoints[index];
        NetworkServer.Spawn(Instantiate(prefab, spawnPoint.transform.position, Quaternion.identity));
    }

    [Server]
    private void ServerHandleEnemySpawn(GameObject prefab)
    {
        ServerSpawnEnemy(prefab);
            
    }

    [Command]
    private void CmdServerHandleEnemySpawn(string prefabName)
    {
        // The lookup returns the first registered prefab with that name, or null if none matches.
        ServerHandleEnemySpawn(NetworkManager.singleton.spawnPrefabs.Find(prefab => prefab.name == prefabName));
    }
    
    public void SpawnEnemy(GameObject prefab)
    {
        // Call the server code from the client
        if (isServer)
            ServerHandleEnemySpawn(prefab);
        else
            CmdServerHandleEnemySpawn(prefab.name);
        
    }
}
