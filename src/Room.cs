/*
 * Base for networked rooms bounded by a polygon collider and drawn as a fog-of-war sprite shape.
 * On the server, the first entry of a pawn for which GetIsPresentObject is true starts the room:
 * the fog fades toward the entry and the other player is teleported in. If the room locks players
 * in, its doors also close and LevelManager is told. A subclass ends the room through OnRoomEnd,
 * which records it in LevelManager and opens the doors. Fog state reaches clients through the
 * _fogOfWarActive SyncVar and a fade RPC.
 */
using System.Collections;
using System.Collections.Generic;
using Desynched;
using Desynched.Interact;
using Desynched.Player;
using Mirror;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.Events;
using Desynched.Time;
using Desynched.Units;

[RequireComponent(
    typeof(SpriteShapeRenderer),
    typeof(SpriteShapeController),
    typeof(PolygonCollider2D)
)]
public abstract class Room : NetworkBehaviour
{
    //ref fields
    const string PATH_MAT_FOW = "Materials/RoomFOWMat";

    /// <summary>
    /// Shader property IDs are looked up once and reused for every material set.
    /// </summary>
    protected static readonly int hash_FadeProgress = Shader.PropertyToID("FadeProgress");
    static readonly int hash_FadeDirection = Shader.PropertyToID("FadeDirection");
    const string PATH_PROFILE_SPRITE_SHAPE_FOW = "Other/SpriteShapeProfile_RoomFOW";

    //settings
    [SerializeField] protected bool HasFogOfWar = true;
    [SerializeField] protected bool TeleportOtherPlayer = true;
    [SerializeField] protected bool RoomLocksPlayersIn = true;

    protected SpriteShapeRenderer _spriteShapeRenderer;
    protected SpriteShapeController _spriteShapeController;
    protected PolygonCollider2D _polygonCollider2D;

    public UnityEvent EventOnRoomStart;
    public UnityEvent EventOnRoomFinished;

    [ReadOnly] public bool Started;
    [ReadOnly] public bool Finished;
    [SyncVar(hook = nameof(Hook_FogOfWarActive))] private bool _fogOfWarActive;
    public List<PlayerSpawnPoint> PlayerSpawnPoints = new List<PlayerSpawnPoint>();
    [HideInInspector] public Bounds RoomBounds;

    [SerializeField] public List<Door> Doors = new List<Door>();

    //fog of war
    Coroutine _fadeFOWRoutine;
    float _fadeFOWProgress;
    const float _fadeFOWDuration = .5f;

    protected virtual void Awake()
    {
        TryGetComponent(out _spriteShapeRenderer);
        TryGetComponent(out _spriteShapeController);
        TryGetComponent(out _polygonCollider2D);

        // Cached once. Collider2D bounds are a world-space axis-aligned box, so LevelManager's
        // containment test also accepts points inside the box but outside the polygon.
        RoomBounds = _polygonCollider2D.bounds;
    }

    public override void OnStartClient()
    {
        if(isServer) return; // runs on server as well

        ClientHandleFOW();
    }

    [ServerCallback]
    public virtual void Initialize (bool alreadyCleared)
    {
        // Cleared or fogless rooms force rendering off. Otherwise the renderer is enabled and the
        // SyncVar turns fog on for clients.
        if (!HasFogOfWar || alreadyCleared)
        {
            _spriteShapeRenderer.forceRenderingOff = true;
            _fogOfWarActive = false;
        } else
        {
            _fogOfWarActive = true;
            _spriteShapeRenderer.enabled = true;
        }

        if (alreadyCleared) SetDoorsInitialState(false); // open doors if room is already cleared

        // Finished makes OnRoomEnter ignore entries into an already cleared room.
        Finished = alreadyCleared;
    }

    [ServerCallback]
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.TryGetComponent(out PlayerPawn playerPawn) && playerPawn.GetIsPresentObject()) OnRoomEnter(playerPawn);
    }

    [ServerCallback]
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.TryGetComponent(out PlayerPawn playerPawn) && playerPawn.GetIsPresentObject()) OnRoomExit(playerPawn);
    }

    protected virtual void OnRoomEnter(PlayerPawn playerPawn)
    {
        // A room starts only once; Started and Finished block every later entry.
        if (Started || Finished) return;

        // The fade direction runs from the entering pawn toward the room's transform position.
        if (HasFogOfWar) Server_TriggerFOWFade(transform.position - playerPawn.transform.position);
        if (TeleportOtherPlayer) TeleportOtherPlayerToRoom(playerPawn);

        Started = true;

        OnRoomStart();
    }

    protected virtual void OnRoomExit(PlayerPawn playerPawn)
    {
        
    }

    protected virtual void OnRoomStart()
    {
        if (RoomLocksPlayersIn)
        {
            SetDoorsLocked(true);
            // LevelManager throws if another locked room is already active.
            LevelManager.StartLockedRoom(this);

        }

        EventOnRoomStart?.Invoke();
    }

    protected virtual void OnRoomEnd()
    {
        Finished = true;
        // EndRoom saves progress before the doors open and the listeners run.
        LevelManager.EndRoom(this);

        SetDoorsLocked(false);

        EventOnRoomFinished?.Invoke();

    }


    void Hook_FogOfWarActive(bool oldState, bool newState) // triggers if _fogOfWarActive is changed
    {
        // Changes arriving before spawn are ignored; OnStartClient applies the state at spawn
        // instead.
        if (!networkSpawned) return;
        if(isServer) return; // Runs on Server as well
        
        ClientHandleFOW();

    }

    protected void Server_TriggerFOWFade (Vector2 direction)
    {
        LocalTriggerFOWFade(direction);
        // The RPC excludes the owner, and the server has already faded locally.
        RPC_TriggerFOWFade(direction); // send to client
    }

    [ClientRpc(includeOwner = false)]
    private void RPC_TriggerFOWFade(Vector2 direction)
    {
        LocalTriggerFOWFade(direction);
    }

    private void LocalTriggerFOWFade(Vector2 direction)
    {
        _spriteShapeRenderer.material.SetVector(hash_FadeDirection, direction);

        _fadeFOWProgress = 0;
        // A new trigger restarts progress at 0. A running fade just continues from there instead
        // of starting a second coroutine.
        _fadeFOWRoutine ??= StartCoroutine(FadeFOWRoutine());
    }

    private void ClientHandleFOW()
    {
        // Rendering goes off when the room has no fog or the fog is inactive; otherwise the
        // renderer is enabled.
        if (!HasFogOfWar || (HasFogOfWar && !_fogOfWarActive))
        {
            if (_fadeFOWRoutine != null) return; // wait with turning off rendering until fade FOW is complete
            else _spriteShapeRenderer.forceRenderingOff = true;
        }
        else
            _spriteShapeRenderer.enabled = true;

    }

    protected void SetFogOfWar(float value)
    {
        _spriteShapeRenderer.material.SetFloat(hash_FadeProgress, value);
    }

    protected IEnumerator FadeFOWRoutine()
    {
        while(_fadeFOWProgress < 1)
        {
            yield return null;
            // Progress rises by deltaTime / 0.5 per frame. At 60 frames per second that is about
            // 0.033 a frame, so the fade finishes in about 30 frames.
            _fadeFOWProgress += Time.deltaTime / _fadeFOWDuration;
            SetFogOfWar(Mathf.Clamp(_fadeFOWProgress, 0, 1));
        }
        // On the server this changes the SyncVar, and the hook then turns rendering off on clients
        // whose fade has ended.
        _fogOfWarActive = false;
        _fadeFOWRoutine = null;
    }

    protected void SetDoorsLocked(bool locked)
    {
        foreach (var door in Doors)
        {
            // Locking closes doors in Synch mode only; unlocking opens them in both Synch and
            // Desynch.
            if (locked) door.CloseDoor(TimeMode.Synch);
            else
            {
                door.OpenDoor(TimeMode.Synch);
                door.OpenDoor(TimeMode.Desynch);
            }
        }
    }

    protected void SetDoorsInitialState (bool locked)
    {
        foreach (var door in Doors)
        {
            door.OpenedAtStart = !locked;
        }

        // do not check networkserver here, because doors check it themselves
        SetDoorsLocked(locked);
    }

    protected void TeleportOtherPlayerToRoom (PlayerPawn currentPlayerInRoom)
    {
        Debug.Log($"{name} teleport other Player to room");
        Debug.Log($" local exists: {PlayerController.LocalPlayerExists}, entered: {currentPlayerInRoom}, pawn: {PlayerController.LocalPlayerContr?.Pawn}");
        // Whichever pawn entered, the other player's pawn is teleported to its position, if that
        // other player exists.
        if (PlayerController.LocalPlayerExists && currentPlayerInRoom == PlayerController.LocalPlayerContr.Pawn)
        {
            Debug.Log($"current player is Player 1");
            if (PlayerController.RemotePlayerExists) // if player1 exists, teleport player2 to player 1
            {
                Debug.Log($"player 2 exists, teleporting");
                PlayerController.RemotePlayerContr.Pawn.TeleportToPosition(currentPlayerInRoom.transform.position);
            }
        }
        else if (PlayerController.RemotePlayerExists)
        {
            if (currentPlayerInRoom == PlayerController.RemotePlayerContr.Pawn)
            {
                Debug.Log($"current player is Player 2");
                if (PlayerController.LocalPlayerExists) // if player2 exists, teleport player1 to player 2
                {
                    Debug.Log($"player 2 exists, teleporting");
                    PlayerController.LocalPlayerContr.Pawn.TeleportToPosition(currentPlayerInRoom.transform.position);
                }
            }
        }
    }

    #region SpawnPointSpawning

    public void SetPlayerSpawnPointsActive (bool active)
    {
        // LevelManager uses this to move where players respawn between rooms.
        foreach (var spawn in PlayerSpawnPoints)
        {
            spawn.SetSpawnPointActive(active);
        }
    }

    #endregion
}
