/*
 * Checks the main menu's three ways out from a fresh start: hosting a new game, continuing from a
 * save that Play.StartWithSave wrote, and quitting the program.
 */
using System.IO;
using Desynched.Cam;
using Desynched.Player;
using Desynched.Units;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
    [Fact]
    public void NewGameSpawnsPlayerOneInTheLevel()
    {
        Play.Start();
        Play.Run("click Play", "click Host");
        // Play.Start gives each test an empty data folder, so with no save there is no Continue
        // button.
        Assert.False(Play.Find("Continue"));
        Play.Run("click New", "frames 200");

        Assert.True(PlayerController.LocalPlayerExists);
        var pawn = (PlayerPawn)PlayerController.LocalPlayerContr.Pawn;
        Assert.True(pawn.IsPlayer1);
        Assert.Equal(new Vector2(-2, 0), (Vector2)pawn.transform.position);
        // The camera follows Player 1's pawn.
        Assert.Equal(pawn.transform, MainCamera.I.Target);
        Assert.Equal("Chapter_1_JAIL", SceneManager.GetActiveScene().name);
        Assert.False(SceneManager.GetSceneByName("LoadScreen").IsValid());
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void ContinueLoadsTheSavedSceneAndWeapon()
    {
        Play.StartWithSave("Shotgun");
        Play.Run("click Play", "click Host", "click Continue", "frames 200");

        Assert.True(PlayerController.LocalPlayerExists);
        // The weapon the save put in Player 1's hands is restored.
        Assert.Equal("Shotgun", PlayerController.LocalPlayerContr.Pawn.EquippedWeapon.PrefabName);
        Assert.Equal("Chapter_1_JAIL", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        Play.Start();
        Play.Run("click Quit");
        Assert.True(StandIn.QuitRequested);
    }
}
