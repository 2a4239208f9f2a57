/*
 * Plays a freshly hosted game through scripted key presses and frame waits, then checks levers,
 * pressure plates, the plate-order puzzle, a lever timer and doors. Each test walks from the spawn
 * at (-2,0) with Walk, where 12 frames move one unit. Positions add up from one walk to the next,
 * so the order of calls decides where each press or plate lands. Every test ends by asserting that
 * StandIn.Errors is empty.
 */
using System.Linq;
using Desynched.Interact;
using Desynched.Player;
using Desynched.Puzzles;
using Desynched.Time;
using Desynched.Units;
using TMPro;
using UnityEngine;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// The cast throws if the local pawn is not a PlayerPawn.
    /// </summary>
    static PlayerPawn Player1 => (PlayerPawn)PlayerController.LocalPlayerContr.Pawn;

    /// <summary>The present door of that scene name (the server adds its netId to the name).</summary>
    static Door Door(string name) => Object.FindObjectsOfType<Door>().Single(d => d.name.StartsWith(name + "(") && d.GetIsPresentObject());

    /// <summary>Walks N frames (12 frames a unit) holding a movement key.</summary>
    static void Walk(string key, int frames) => Play.Run($"key {key} down", $"frames {frames}", $"key {key} up", "frames 2");

    /// <summary>A press of E held for a sixth of a second.</summary>
    static void PressE() => Play.Run("key E down", "frames 10", "key E up", "frames 5");

    /// <summary>From the spawn (-2,0) to (-8,12), beside Lever_V (-7.5,12) and just off PlateV (-9,12).</summary>
    static void WalkToLeverV()
    {
        // 162 frames is 13.5 units up, which puts the pawn at (-2,13.5).
        Walk("W", 162);
        // 72 frames is 6 units left, which puts the pawn at (-8,13.5).
        Walk("A", 72);
        // 18 frames is 1.5 units down, ending at (-8,12).
        Walk("S", 18);
    }

    [Fact]
    public void LeverTogglesAndATimeJumpUndoesItInThePastUntilReplayed()
    {
        Play.HostNewGame();
        WalkToLeverV();
        var lever = Play.Find("Lever_V").GetComponent<Lever>();
        // The lever's desync object, cast to Lever, is checked alongside the lever itself after
        // each step.
        var copy = (Lever)lever.GetDesyncObject();
        PressE();
        Assert.True(lever.LeverIsActivated);
        Assert.True(copy.LeverIsActivated);

        Play.Frames(30);
        // Q switches the player to Desynch mode. The lever stays on, but its copy reads off again.
        Play.Run("key Q down", "frames 2", "key Q up", "frames 2");
        Assert.Equal(TimeMode.Desynch, Player1.GetTimeMode());
        Assert.True(lever.LeverIsActivated);
        Assert.False(copy.LeverIsActivated);

        // After 400 frames the copy is back on.
        Play.Frames(400);
        Assert.True(copy.LeverIsActivated);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void ValueConditionCountsPlateAndLeverUpAndDown()
    {
        Play.HostNewGame();
        WalkToLeverV();
        var vault = Door("Door_Vault");
        // One unit left moves the pawn from (-8,12) onto PlateV at (-9,12).
        Walk("A", 12);
        Assert.True(Play.Find("PlateV").GetComponent<PressurePlate>().IsActive);
        Walk("D", 12);
        Assert.False(Play.Find("PlateV").GetComponent<PressurePlate>().IsActive);
        // The lever alone does not open the vault. It opens only once the plate is held down as
        // well.
        PressE();
        Assert.False(vault.IsOpened);
        Walk("A", 12);
        Assert.True(vault.IsOpened);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void PlatesInOrderFinishTheShotgunPuzzleAndAWrongPlateResetsIt()
    {
        Play.HostNewGame();
        var puzzle = Play.Find("ShotgunPuzzle").GetComponent<Puzzle_Shotgun>();
        // These walks end at (-4,12). The puzzle state stays 0 until a plate is stepped on.
        Walk("W", 144);
        Walk("A", 24);
        Assert.Equal(0, puzzle.puzzleState);
        // Stepping on a wrong plate sets the state to -1.
        Walk("D", 96); // C instead of B
        Assert.Equal(-1, puzzle.puzzleState);

        Walk("A", 96); // A, B, C, A
        Walk("W", 48);
        Walk("D", 48);
        Assert.Equal(1, puzzle.puzzleState);
        Walk("D", 48);
        Walk("S", 48);
        Assert.Equal(2, puzzle.puzzleState);
        Assert.False(Door("Door_Side").IsOpened);
        Walk("A", 96);
        Assert.True(Door("Door_Side").IsOpened);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void LeverTimerCountsDownOnlyWhileItsLeverIsOn()
    {
        Play.HostNewGame();
        Walk("W", 90);
        Walk("D", 132);
        var text = Play.Find("TimerText").GetComponent<TMP_Text>();
        // The text shows the full time before the first press.
        Assert.Equal("5.0", text.text);   // the full time, before the lever is pulled
        PressE();
        Play.Frames(45);
        Assert.Equal("4.0", text.text);

        PressE();
        // A second press turns the lever off, and after 360 frames the text is back to full.
        Play.Frames(360);
        Assert.Equal("5.0", text.text);

        PressE();
        // With the lever on for 310 frames, the player's text shows "Too slow!".
        Play.Frames(310);
        Assert.Equal("Too slow!", Player1.GetComponentInChildren<TMP_Animated>().text);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void StandaloneDoorsOpenOnAPressWithinTheirModeAndUses()
    {
        Play.HostNewGame();
        Walk("S", 48);
        // These walks end at (3.5,-4), beside Door_Side.
        Walk("D", 66);
        var side = Door("Door_Side");
        PressE();
        Assert.True(side.IsOpened);
        var opened = side.transform.Find("Opened").GetComponentInChildren<SpriteRenderer>();
        Assert.Equal(1f, opened.material.GetFloat(Shader.PropertyToID("Highlight"))); // the visual hidden at the start is highlighted too
        PressE();
        Assert.False(side.IsOpened);

        Walk("D", 48);
        var cowboy = Door("Door_Cowboy");
        PressE();
        // After two presses, Door_Cowboy is still open.
        PressE();
        Assert.True(cowboy.IsOpened);

        Walk("S", 48);
        PressE();
        Assert.False(Door("Door_Cyborg").IsOpened);
        Assert.Empty(StandIn.Errors);
    }
}
