/*
 * Walks Player 1 east through Chapter_1_JAIL into its rooms and checks how they lock, spawn
 * enemies, open their doors and write progress to the save. KillAll clears the current wave with
 * lethal damage, Opened finds a door's present object by its scene name, and Saved reads the save
 * back from disk on every call. The second test starts from a save that marks the combat room
 * cleared.
 */
using System.Linq;
using Desynched.AI;
using Desynched.Health;
using Desynched.Interact;
using Desynched.Player;
using Desynched.Units;
using UnityEngine;
using Xunit;

public class RoomTests
{
    static PlayerPawn Player1 => (PlayerPawn)PlayerController.LocalPlayerContr.Pawn;

    /// <summary>The present door of that scene name (the server adds its netId to the name).</summary>
    static bool Opened(string door) => Object.FindObjectsOfType<Door>().Single(d => d.name.StartsWith(door + "(") && d.GetIsPresentObject()).IsOpened;

    static StateController[] Enemies() => Play.Find("CombatRoom").GetComponentsInChildren<StateController>();

    static void KillAll()
    {
        foreach (var enemy in Enemies())
            StatusEffect.TryDealDamage(new StatusEffect { Damage = 100 }, Player1, enemy.Pawn.GetComponent<EntityHealth>());
        // The five frames let the room react to the deaths and spawn its next wave.
        Play.Frames(5);
    }

    /// <summary>
    /// Without a save this gives a default SceneData, whose mask reads as 0.
    /// </summary>
    static SceneData Saved() => SaveManager.Load(out var data) ? data.CurrentSceneData : default;

    [Fact]
    public void CombatRoomLocksSpawnsTwoWavesThenOpensAndSaves()
    {
        Play.HostNewGame();
        // 170 frames of walking east take Player 1 through the west door into the combat room,
        // which locks behind them.
        Play.Run("key D down", "frames 170", "key D up", "frames 2");

        Assert.True(LevelManager.InActiveLockedRoom);
        Assert.False(Opened("Door_CombatW"));
        Assert.False(Opened("Door_CombatE"));
        Assert.Equal("Enemy_Grunt", Assert.Single(Enemies()).enemyPawnPrefab.name);
        Assert.Equal(new Vector2(24, 3), (Vector2)Enemies()[0].transform.position);

        KillAll();
        // Clearing the first wave of one grunt brings a second wave of two.
        Assert.Equal(2, Enemies().Count(e => e.Pawn.IsAlive));
        Assert.Equal(0UL, Saved().CompletedRoomsMask); // saved at the level's start only

        KillAll();
        Assert.False(LevelManager.InActiveLockedRoom);
        Assert.True(Opened("Door_CombatW"));
        Assert.True(Opened("Door_CombatE"));
        // Bit 1 (0b10) marks room 1 as cleared, the same index as lastClearedRoom.
        Assert.Equal(0b10UL, Saved().CompletedRoomsMask);
        Assert.Equal(1, Saved().lastClearedRoom);
        Assert.True(PlayerSpawnPoint.TryGetSpawnPoint(PlayerSpawnPoint.SpawnPointType.Player1, out var spawn));
        // The Player 1 spawn point moves to the cleared room, at (13, 0).
        Assert.Equal(new Vector2(13, 0), (Vector2)spawn.transform.position);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void ConditionalRoomFinishesWhenItsLeverIsPulled()
    {
        // An empty weapon name, the mask 0b10 and last cleared room 1 make a save of the level
        // with the combat room already done.
        Play.StartWithSave("", 0b10, 1);
        Play.Run("click Play", "click Host", "click Continue", "frames 200");

        // The saved cleared combat room: open, and Player 1 starts at its spawn point.
        Assert.Equal(new Vector2(13, 0), (Vector2)Player1.transform.position);
        Assert.True(Opened("Door_CombatE"));
        Assert.Empty(Enemies());

        // Walks on east to the conditional room and then north to its lever.
        Play.Run("key D down", "frames 300", "key D up", "key W down", "frames 18", "key W up", "frames 2");
        Assert.False(Opened("Door_CondW"));
        Assert.True(LevelManager.InActiveLockedRoom);

        Play.Run("key E down", "frames 2", "key E up", "frames 2");
        Assert.True(Play.Find("Lever_Cond").GetComponent<Lever>().LeverIsActivated);
        Assert.True(Opened("Door_CondW"));
        Assert.True(Opened("Door_CondE"));
        // Finishing the lever room adds bit 2, so 0b10 becomes 0b110.
        Assert.Equal(0b110UL, Saved().CompletedRoomsMask);
        Assert.Empty(StandIn.Errors);
    }
}
