using System.Collections.Generic;
using Desynched.AI;
using Desynched.DialogueSystem;
using Desynched.Interact;
using Desynched.Level.Rooms;
using Desynched.Player;
using Desynched.Puzzles;
using Desynched.Time;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using static Build;

/// <summary>
/// Rooms and the interactable world: the lever and door prefabs (NetworkPrefabs/Interact/, also
/// the source of their desync copies); east of the start room a combat room (two doors, two
/// enemy waves) and a conditional room (a lever finishes it); north the pressure-plate puzzles and
/// the lever timer; south the standalone doors; on Player 1's path the intro trigger. The intro
/// trigger and the lever timer call lines of the dialogue part's PlayerLines.
/// </summary>
public static partial class Game
{
    /// <summary>The level's standalone door that anyone opens (the plate puzzle opens it too).</summary>
    public static Door_Standalone DoorSide;

    static partial void WorldResources()
    {
        Assets["LeverOn"] = Sprite("LeverOn");
        Assets["LeverOff"] = Sprite("LeverOff");
        StandIn.AddResource("NetworkPrefabs/Interact/Lever", LeverObject(Prefab("Lever", "Synched", "Friendly")).gameObject);
        StandIn.AddResource("NetworkPrefabs/Interact/Door", DoorObject<Door>(Prefab("Door", "Synched"), true).gameObject);
        StandIn.AddResource("NetworkPrefabs/Interact/Door_Standalone", DoorObject<Door_Standalone>(Prefab("Door_Standalone", "Synched"), false).gameObject);
    }

    static partial void WorldArea(LevelManager levelManager)
    {
        Go("WorldLog").Add<WorldLog>();

        // The combat room: entering closes both doors; a grunt, then an inmate and a drone.
        var combat = Room<Room_Combat>("CombatRoom", 20, 0, 16, 12);
        RoomSpawnPoints(combat, 13);
        combat.Doors = new List<Door> { SceneDoor<Door>("Door_CombatW", 11, 0, true), SceneDoor<Door>("Door_CombatE", 29, 0, true) };
        Set(combat.GetComponent<EnemyWaveSpawner>(),
            "_waves", new List<EnemyWave> { Wave("AI_Grunt"), Wave("AI_Inmate", "AI_Drone") },
            "_enemySpawnPoints", new List<Vector2> { new(24, 3), new(24, -3) });

        // The conditional room: its lever counts while the room runs; one pull finishes it.
        var conditional = Room<Room_Conditional>("ConditionalRoom", 38, 0, 12, 12);
        RoomSpawnPoints(conditional, 33);
        conditional.Doors = new List<Door> { SceneDoor<Door>("Door_CondW", 31, 0, true), SceneDoor<Door>("Door_CondE", 45, 0, true) };
        var roomMet = new UnityEvent<TimeMode>();
        roomMet.AddListener(_ => conditional.FinishRoom());
        var valueCondition = Go("ValueCondition", null, 38, 5).Add<Puzzle_ValueCondition>("ValueToReach", 1, "AllowDesynchedActions", true, "OnConditionMet", roomMet);
        var activeOnly = new UnityEvent<TimeMode>();
        activeOnly.AddListener(valueCondition.IncreaseValueByOne);
        var roomCondition = conditional.gameObject.Add<RoomCondition_ActiveOnly>("Event", activeOnly);
        SceneLever("Lever_Cond", 38, 3, roomCondition.InvokeEvent, valueCondition.DecreaseValueByOne);
        levelManager.rooms.Add(combat);
        levelManager.rooms.Add(conditional);
        RoomWalls("CombatRoom", 12, 28, 6);
        RoomWalls("ConditionalRoom", 32, 44, 6);

        // Standalone doors south of the start room: anyone, the Cowboy once, the Cyborg only.
        DoorSide = SceneDoor<Door_Standalone>("Door_Side", 5, -4, false);
        Set(SceneDoor<Door_Standalone>("Door_Cowboy", 9, -4, false), "_DoorMode", Door_Standalone.DoorMode.CowboyOnly, "CanOnlyInteractOnce", true);
        Set(SceneDoor<Door_Standalone>("Door_Cyborg", 9, -8, false), "_DoorMode", Door_Standalone.DoorMode.CyborgOnly);

        // Plates in order A, B, C (then A again) finish the shotgun puzzle and open the side door;
        // the plates lie in a triangle, so the way from C back to A crosses no other plate.
        var finished = new UnityEvent();
        finished.AddListener(() => DoorSide.OpenDoor(TimeMode.Synch));
        var shotgun = Go("ShotgunPuzzle", null, 0, 14).Add<Puzzle_Shotgun>("_onFinished", finished);
        var plates = new[] { Plate("PlateA", -4, 12), Plate("PlateB", 0, 16), Plate("PlateC", 4, 12) };
        Set(shotgun, "interactablePlates", System.Array.ConvertAll(plates, p => p.gameObject));
        for (int i = 0; i < plates.Length; i++)
            plates[i].gameObject.Add<Puzzle_Shotgun_Plate>("correspondingPlate", plates[i], "nextPlate", plates[(i + 1) % plates.Length], "manager", shotgun);

        // Standing on the plate and pulling the lever beside it (value 2) opens the vault door.
        var vault = SceneDoor<Door>("Door_Vault", -9, 15, false);
        var vaultMet = new UnityEvent<TimeMode>();
        vaultMet.AddListener(vault.OpenDoor);
        var vaultCondition = Go("ValueCondition2", null, -9, 14).Add<Puzzle_ValueCondition>("ValueToReach", 2, "AllowDesynchedActions", true, "OnConditionMet", vaultMet);
        var plateV = Plate("PlateV", -9, 12);
        plateV._onActivate.AddListener(vaultCondition.IncreaseValueByOne);
        plateV._onDeactivate.AddListener(vaultCondition.DecreaseValueByOne);
        SceneLever("Lever_V", -7.5f, 12, vaultCondition.IncreaseValueByOne, vaultCondition.DecreaseValueByOne);

        // The lever timer counts down while its lever is on, its text above it; a timed lever.
        var timer = Go("LeverTimer", null, 9, 11).Add<Puzzle_LeverTimer>("TimeToReach", 5, "time", 5f);
        timer.OnConditionReached.AddListener(() => PlayerLines.CallDialogueOnPlayer1(1));
        var canvas = Canvas("TimerCanvas", timer.transform, RenderMode.WorldSpace, raycaster: false);
        canvas.Add<Puzzle_LeverTimer_TextDisplay>("levelTimer", timer, "text", Text("TimerText", canvas.transform, "5.0"));
        SceneLever("Lever_Timer", 9, 9, _ => timer.LeverActive(), _ => timer.LeverInactive());
        Set(SceneLever("Lever_Timed", 13, 9, null, null), "TimedLever", true, "TimedLever_SecondsActive", 3f);

        // On Player 1's path, once: Player 1's intro line.
        var intro = Go("IntroTrigger", null, 5, 0);
        intro.Add<NetworkIdentity>();
        var zone = intro.Add<BoxCollider2D>();
        zone.size = new Vector2(1, 6);
        zone.isTrigger = true;
        var introEvent = new UnityEvent();
        introEvent.AddListener(() => PlayerLines.CallDialogueOnPlayer1(0));
        intro.Add<CallEventOnTrigger>("Event", introEvent);
    }

    /// <summary>
    /// Walls one unit thick around a room's floor x0..x1, -h..h, open at the doors (y = 0 on the
    /// west and east sides): static colliders that shots stop on, also in the time simulation.
    /// </summary>
    static void RoomWalls(string room, float x0, float x1, float h)
    {
        void Wall(float cx, float cy, float width, float height)
        {
            var wall = Go(room + "_Wall", null, cx, cy, "Default");
            wall.Add<BoxCollider2D>().size = new Vector2(width, height);
            wall.Add<TimePhysicsObject2D>("TimePhysicsObject2DType", TimePhysicsObject2DType.Static);
        }
        float side = h + 1 - 0.5f, sideY = (0.5f + h + 1) / 2;
        Wall((x0 + x1) / 2, h + 0.5f, x1 - x0 + 2, 1);
        Wall((x0 + x1) / 2, -h - 0.5f, x1 - x0 + 2, 1);
        foreach (var x in new[] { x0 - 1, x1 + 1 })
        {
            Wall(x, sideY, 1, side);
            Wall(x, -sideY, 1, side);
        }
    }

    /// <summary>The room's Player 1 and Player 2 spawn points at (x, 0) and (x, -2).</summary>
    static void RoomSpawnPoints(Room room, float x)
    {
        var p = room.transform.position;
        room.PlayerSpawnPoints = new List<PlayerSpawnPoint>
        {
            Go(room.name + "_P1", room.transform, x - p.x, -p.y).Add<PlayerSpawnPoint>("_spawnPointType", PlayerSpawnPoint.SpawnPointType.Player1),
            Go(room.name + "_P2", room.transform, x - p.x, -2 - p.y).Add<PlayerSpawnPoint>("_spawnPointType", PlayerSpawnPoint.SpawnPointType.Player2),
        };
    }

    /// <summary>A wave of the enemies helper's controller prefabs (NetworkPrefabs/AI/...).</summary>
    static EnemyWave Wave(params string[] controllers) => new()
    {
        enemies = System.Array.ConvertAll(controllers, c => UnityEngine.Resources.Load<GameObject>("NetworkPrefabs/AI/" + c).GetComponent<StateController>()),
    };

    /// <summary>A lever (prefab or scene object): base and handle sprites, events with the time mode.</summary>
    static Lever LeverObject(GameObject go, UnityAction<TimeMode> onActivate = null, UnityAction<TimeMode> onDeactivate = null)
    {
        go.Add<NetworkIdentity>();
        go.Add<SortingGroup>();
        go.Add<BoxCollider2D>();
        var leverBase = Go("Base", go.transform);
        leverBase.Add<SpriteRenderer>().sprite = Sprite("LeverBase");
        var handle = Go("Handle", go.transform);
        handle.Add<SpriteRenderer>().sprite = Get<Sprite>("LeverOff");
        handle.Add<Animator>();
        var activate = new UnityEvent<TimeMode>();
        if (onActivate != null) activate.AddListener(onActivate);
        var deactivate = new UnityEvent<TimeMode>();
        if (onDeactivate != null) deactivate.AddListener(onDeactivate);
        return go.Add<Lever>("PrefabName", "Lever", "_handle", handle, "_base", leverBase, "_highlightMat", Get<Material>("HighlightMat"),
            "_handleActiveSprite", Get<Sprite>("LeverOn"), "_handleDisabledSprite", Get<Sprite>("LeverOff"),
            "_OnActivate", activate, "_OnDeactivate", deactivate, "CanBeHitByProjectile", true);
    }

    static Lever SceneLever(string name, float x, float y, UnityAction<TimeMode> onActivate, UnityAction<TimeMode> onDeactivate) =>
        LeverObject(Go(name, null, x, y, "Synched", "Friendly"), onActivate, onDeactivate);

    /// <summary>
    /// A door: "Opened" and "Closed" parts with their sprites on a child; the closed part is solid
    /// (shots stop on it), and the opened part of a door that players use too (the interaction
    /// finds it); the part for the start state is the active one, as the editor leaves it.
    /// </summary>
    static T DoorObject<T>(GameObject go, bool openedAtStart) where T : Door
    {
        go.Add<NetworkIdentity>();
        GameObject Part(string name, bool active)
        {
            var part = Go(name, go.transform, layer: "Synched", tag: "Friendly");
            if (name == "Closed" || typeof(IInteractable).IsAssignableFrom(typeof(T))) part.Add<BoxCollider2D>();
            Go("Sprite", part.transform).Add<SpriteRenderer>().sprite = Sprite("Door" + name);
            part.SetActive(active);
            return part;
        }
        return go.Add<T>("PrefabName", typeof(T).Name, "OpenedAtStart", openedAtStart,
            "_openedDoor", Part("Opened", openedAtStart), "_closedDoor", Part("Closed", !openedAtStart));
    }

    static T SceneDoor<T>(string name, float x, float y, bool openedAtStart) where T : Door =>
        DoorObject<T>(Go(name, null, x, y, "Synched"), openedAtStart);

    /// <summary>A pressure plate: a 1×1 trigger that projectiles pass.</summary>
    static PressurePlate Plate(string name, float x, float y)
    {
        var go = Go(name, null, x, y, "IgnoreProjectile");
        go.Add<NetworkIdentity>();
        go.Add<SpriteRenderer>().sprite = Sprite(name + "_Off");
        go.Add<BoxCollider2D>().isTrigger = true;
        return go.Add<PressurePlate>("_activeSprite", Sprite(name + "_On"), "_inactiveSprite", Sprite(name + "_Off"));
    }
}

/// <summary>
/// The screen's part for the world, as nothing is drawn: prints each door opening or closing
/// ("[door] Door_CombatW(12) closed") and, every sixth of a second while a locked room runs, where
/// Player 1 and the room's living enemies are ("[fight] Player (12.6, 3.0) 10hp | Enemy_Grunt (23.5, 3.0) 100%").
/// </summary>
public class WorldLog : MonoBehaviour
{
    readonly Dictionary<Door, bool> _doors = new();
    LevelManager _levelManager;

    void Start() => _levelManager = FindObjectOfType<LevelManager>();

    void LateUpdate()
    {
        foreach (var door in FindObjectsOfType<Door>())
        {
            if (!door.GetIsPresentObject() || !door.isServer) continue;
            if (_doors.TryGetValue(door, out var opened) && opened != door.IsOpened)
                Debug.Log($"[door] {door.name} {(door.IsOpened ? "opened" : "closed")}");
            _doors[door] = door.IsOpened;
        }

        var room = _levelManager ? _levelManager.ActiveLockedRoom : null;
        if (room == null || Time.frameCount % 10 != 0 || !PlayerController.LocalPlayerExists) return;
        var player = PlayerController.LocalPlayerContr.Pawn;
        var line = $"[fight] Player {(Vector2)player.transform.position} {player.EntityHealth.PercentHealth * 10:0}hp";
        foreach (var enemy in room.GetComponentsInChildren<StateController>())
            if (enemy.Pawn != null && enemy.Pawn.IsAlive)
                line += $" | {enemy.enemyPawnPrefab.name} {(Vector2)enemy.Pawn.transform.position} {enemy.Pawn.EntityHealth.PercentHealth * 100:0}%";
        Debug.Log(line);
    }
}
