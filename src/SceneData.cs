/*
 * Serializable record of a scene's name, cleared-room bitmask and last cleared room.
 */
using Mirror;
using UnityEngine;

[System.Serializable]
public struct SceneData 
{
    public string SceneName;
    public ulong CompletedRoomsMask;
    public int lastClearedRoom;
}
