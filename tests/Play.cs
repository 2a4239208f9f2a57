using System;
using System.IO;
using Desynched.Health;
using Desynched.Player;
using Desynched.Units;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as play/ does, once per test: a fresh engine, the same Random draws and its own save folder.</summary>
static class Play
{
    /// <summary>A port of this test run's own, so runs side by side don't meet.</summary>
    static readonly int TestPort = 20000 + Environment.ProcessId % 5000;

    public static void Start(bool keepSave = false)
    {
        if (!keepSave)
        {
            var data = Path.Combine(Path.GetTempPath(), "desynched-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("DESYNCHED_DATA", data);
        }
        Environment.SetEnvironmentVariable("DESYNCHED_PORT", TestPort.ToString());
        Program.RealTime = false;
        StandIn.Reset();
        UnityEngine.Random.InitState(0);   // not the clock's seed: a gun's spread draws the same in every run
        Game.Setup();
        SceneManager.LoadScene("MainMenu");
        Frames(5);
    }

    /// <summary>Starts the game with a save of Chapter_1_JAIL in its folder, Player 1 holding that weapon.</summary>
    public static void StartWithSave(string weapon, ulong completedRooms = 0, int lastClearedRoom = 0)
    {
        Start();
        var save = new GameData { CurrentSceneData = new SceneData { SceneName = "Chapter_1_JAIL", CompletedRoomsMask = completedRooms, lastClearedRoom = lastClearedRoom } };
        save.PlayerData_Player1.EquippedWeapon = weapon;
        Xunit.Assert.True(SaveManager.Save(save));
        Start(keepSave: true);
    }

    public static void Run(params string[] commands)
    {
        foreach (var command in commands) Program.Command(command);
    }

    public static void Frames(int count) => Run("frames " + count);

    public static void HostNewGame()
    {
        Start();
        Run("click Play", "click Host", "click New", "frames 200");
    }

    /// <summary>Hosts a new game; Player 1 walks east onto the level's Revolver, takes it (E) and aims east.</summary>
    public static Pawn HostWithRevolver()
    {
        HostNewGame();
        Run("key D down", "frames 24", "key D up", "key E down", "frames 2", "key E up", "mouse 1900 540", "frames 5");
        return PlayerController.LocalPlayerContr.Pawn;
    }

    /// <summary>A plain enemy to shoot at: the Enemy_Grunt pawn without its AI.</summary>
    public static EnemyHealth Enemy(float x, float y)
    {
        var pawn = EnemyPawn.Create(null, new Vector2(x, y), out _, "Enemy_Grunt");
        NetworkServer.Spawn(pawn.gameObject);
        return pawn.GetComponent<EnemyHealth>();
    }

    public static GameObject Find(string name) => GameObject.Find(name);
}
