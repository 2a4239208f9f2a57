/*
 * Tracks a scene's rooms, spawn positions and player deaths for the server. On Start the server
 * reads the saved scene data, marks each room cleared or not from the completed-rooms mask, and
 * enables the last cleared room's spawn points. Rooms then report through StartLockedRoom and
 * EndRoom, which move the spawn points and save progress. A player's first spawn uses a spawn
 * point and later spawns use saved positions. Death reports decide between waiting on a time jump
 * and showing the game over menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Desynched.Player;
using Desynched.Time;
using Desynched.Units;
using Mirror;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    private static LevelManager I;
    public static bool Exists => I != null;

    /// <summary>
    /// Order matters: a room's index in this list is its bit in the saved completed-rooms mask.
    /// </summary>
    [SerializeField] public List<Room> rooms = new List<Room>();
    public Room ActiveLockedRoom;
    public static bool InActiveLockedRoom => I && I.ActiveLockedRoom != null;
    private static Room lastClearedRoom;
    private static SceneData _sceneData;

    private bool Player1_HasSpawned;
    private bool Player2_HasSpawned;

    private bool Player1_HasDied;
    private bool Player2_HasDied;

    private Coroutine _coroutine_MonitorPlayerDeaths;

    private void Awake()
    {
        // Only the old component is destroyed, not its GameObject.
        if (I && I != this)
            Destroy(I);

        I = this;
    }
    private void Start()
    {
        Initialize();
        RequestPlayerSpawn();
    }

    [ServerCallback]
    public static void Initialize ()
    {
        if (!NetworkServer.active) return;

        _sceneData = GameStateManager.GetSavedScene();

        // The active scene name is written back and saved at once, so a retry finds the game
        // being played even before its first cleared room.
        _sceneData.SceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        GameStateManager.SetSceneData(_sceneData);
        GameStateManager.SaveGameState();

        Debug.Log($"Current Scene: {_sceneData.SceneName} | mask: {_sceneData.CompletedRoomsMask} bits: {Convert.ToString((long)_sceneData.CompletedRoomsMask, 2)}");

        // Example: if rooms 0 and 2 are cleared, lastClearedRoom ends at 2, the highest cleared
        // index. If none are cleared, the saved value stays.
        for (var i = 0; i < I.rooms.Count; i++)
        {
            var roomCleared = _sceneData.CompletedRoomsMask.HasFlag(i);
            I.rooms[i].Initialize(roomCleared);
            if (roomCleared) _sceneData.lastClearedRoom = i;
        }

        lastClearedRoom = I.rooms[_sceneData.lastClearedRoom];
        lastClearedRoom.SetPlayerSpawnPointsActive(true);
    }

    public static void StartLockedRoom (Room newRoom)
    {
        if (InActiveLockedRoom)
            throw new Exception("Two locked rooms wtf");

        Debug.Log($"Start locked room: {newRoom}");
        I.ActiveLockedRoom = newRoom;

        I.ActiveLockedRoom.SetPlayerSpawnPointsActive(true);

        TimeManager.FurthestTimeJumpPossibleTick = TimeManager.syncTick;
    }

    public static void EndRoom (Room room)
    {
        var index = I.rooms.FindIndex(x => x == room);
        // Room index 3 gives bit 8, and OR-ing keeps the rooms cleared earlier.
        ulong bitmask = 1UL << index;
        _sceneData.CompletedRoomsMask |= bitmask;

        if (lastClearedRoom) lastClearedRoom.SetPlayerSpawnPointsActive(false);
        lastClearedRoom = room;

        // Spawn points move to the cleared room unless another locked room is active, in which
        // case that room's points are turned off. When the cleared room is itself the active
        // locked room, its points, enabled in StartLockedRoom, stay on.
        if (InActiveLockedRoom && I.ActiveLockedRoom != room)
        {
            I.ActiveLockedRoom.SetPlayerSpawnPointsActive(false);
        }
        else
            if(!InActiveLockedRoom) room.SetPlayerSpawnPointsActive(true);

        I.ActiveLockedRoom = null;
        _sceneData.lastClearedRoom = index;
        GameStateManager.SetSceneData(_sceneData);
        GameStateManager.SaveGameState();
    }

    static void RequestPlayerSpawn ()
    {
        // Adds a player only when a connection exists, it is ready, and it has no player identity
        // yet.
        if (NetworkClient.connection != null && NetworkClient.connection.identity == null && NetworkClient.ready)
            NetworkClient.AddPlayer();
    }

    public static Vector2 GetPlayerSpawnPosition (bool player1) => I._GetPlayerSpawnPosition(player1);

    Vector2 _GetPlayerSpawnPosition(bool player1)
    {
        var type = player1 ? PlayerSpawnPoint.SpawnPointType.Player1 : PlayerSpawnPoint.SpawnPointType.Player2 ;
        Vector2 pos = Vector2.zero;

        // The first call for each player on this instance takes a spawn point, and it throws if
        // none is found.
        if (player1 && !Player1_HasSpawned || !player1 && !Player2_HasSpawned)
        {
            if (PlayerSpawnPoint.TryGetSpawnPoint(type, out var spawnpoint))
            {
                if (player1) { Player1_HasSpawned = true; } else { Player2_HasSpawned = true; } 
                return spawnpoint.transform.position;
            }
            throw new Exception($"Unable to get {nameof(PlayerSpawnPoint)} for {type}");
        }

        // get saved data
        var playerData = GameStateManager.GetPlayerData(player1);
        (pos.x, pos.y) = (playerData.Position_X, playerData.Position_Y);

        // Outside a locked room the saved position is used as it is. Inside one, a saved position
        // outside the room's bounds is replaced by a spawn point.
        if (!InActiveLockedRoom) return pos;

        // if the player is in an active locked Room -> use the dynamic spawnpoint inside the room instead of his last saved pos
        if (ActiveLockedRoom.RoomBounds.Contains(pos)) return pos;
        else
        {
            if (PlayerSpawnPoint.TryGetSpawnPoint(type, out var spawn))
            {
                return spawn.transform.position;
            }
            else throw new Exception($"Unable to get {nameof(PlayerSpawnPoint)} for {type}");

        }
    }

    [Server]
    public static void OnPlayerDeath (PlayerPawn playerPawn, bool died)
    {
        if (playerPawn.IsPlayer1)
            I.Player1_HasDied = died;
        else
            I.Player2_HasDied = died;

        CheckGameOverCondition();
    }

    [Server]
    public static void CheckGameOverCondition ()
    {
        // Game over is only considered once player 1 is dead and player 2 is dead or absent.
        if (I.Player1_HasDied && (I.Player2_HasDied || !PlayerController.RemotePlayerExists))
        {
            Debug.Log($"Player1 can save himself? {PlayerController.LocalPlayerContr.CanSaveItSelfWithTimeJump()}");
            if ((I.Player1_HasDied && PlayerController.LocalPlayerContr.CanSaveItSelfWithTimeJump()) || 
                (PlayerController.RemotePlayerExists && I.Player2_HasDied && PlayerController.RemotePlayerContr.CanSaveItSelfWithTimeJump()))
            {
                // At most one monitor runs, because ??= skips starting another while the field
                // holds one.
                I._coroutine_MonitorPlayerDeaths ??= I.StartCoroutine(I.MonitorPlayerDeaths());
            }
            else
            {
                Desynched.Menu.GameOverMenu.SetActive(true);
                // The death flags are cleared once the menu is shown, so later checks start fresh.
                I.Player1_HasDied = false;
                I.Player2_HasDied = false;
            }
        }
    }

    private IEnumerator MonitorPlayerDeaths ()
    {
        // Waits while any dead player can still save itself with a time jump, then checks again.
        // That check either shows game over or does nothing if both flags were reset in the
        // meantime.
        while((Player1_HasDied && PlayerController.LocalPlayerContr.CanSaveItSelfWithTimeJump()) 
            || (PlayerController.RemotePlayerExists && (I.Player2_HasDied && PlayerController.RemotePlayerContr.CanSaveItSelfWithTimeJump())))
            yield return null;

        _coroutine_MonitorPlayerDeaths = null;
        CheckGameOverCondition();
    }
}
