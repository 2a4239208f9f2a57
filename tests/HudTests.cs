/*
 * Drives a hosted game through Play's text commands (key, click, frames) and checks the pause
 * menu, the game-over menu with its Retry, and the HUD widgets. Each test begins from a fresh
 * start through Play.HostNewGame or Play.Start, so no test relies on another's state. Hit damages
 * the local player's pawn the way the game does, and Hud looks up a scene object by name and takes
 * one of its components.
 */
using Desynched.Health;
using Desynched.Menu;
using Desynched.Player;
using Desynched.Time;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class HudTests
{
    /// <summary>
    /// Each key state lasts one frame, so the game sees one press; run twice in a row, it opens the
    /// pause menu and then shuts it.
    /// </summary>
    static readonly string[] PressEscape = { "key Escape down", "frames 1", "key Escape up", "frames 1" };

    /// <summary>A hit on Player 1 as the game deals one (a time action on the pawn's health).</summary>
    static void Hit(float damage)
    {
        var pawn = PlayerController.LocalPlayerContr.Pawn;
        // The assertion fails the test whenever TryDealDamage returns false, so callers must hit a
        // pawn that can still take damage.
        Assert.True(StatusEffect.TryDealDamage(new StatusEffect { Damage = damage }, (ITimeObject)pawn, pawn.GetComponent<PlayerHealth>()));
    }

    /// <summary>
    /// GameObject.Find returns null for inactive objects, so asking for a hidden widget throws a
    /// NullReferenceException here.
    /// </summary>
    static T Hud<T>(string name) where T : Component => Play.Find(name).GetComponent<T>();

    [Fact]
    public void EscapePausesQuitLeavesForTheMenuAndHostingAgainWorks()
    {
        Play.HostNewGame();
        Assert.False(PauseMenu.I.gameObject.activeSelf);
        Play.Run(PressEscape);
        Assert.True(PauseMenu.I.gameObject.activeSelf);
        Play.Run(PressEscape);
        Assert.False(PauseMenu.I.gameObject.activeSelf);

        Play.Run(PressEscape);
        // The 100 frames give the quit time to stop networking and load MainMenu before the checks
        // below.
        Play.Run("click Quit", "frames 100");
        Assert.False(NetworkServer.active || NetworkClient.active);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // No leftover LoadScreen scene may stay loaded after leaving the game.
        Assert.False(SceneManager.GetSceneByName("LoadScreen").IsValid());
        Assert.False(PauseMenu.I.gameObject.activeSelf);
        Assert.True(Play.Find("Play"));

        Play.Run("click Play", "click Host", "click New", "frames 200");
        Assert.True(PlayerController.LocalPlayerExists);
        Assert.True(TimeManager.I); // the persistent objects are spawned again for the new hosting
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void PlayerOneDyingPastSavingShowsGameOverAndRetryReloadsTheSave()
    {
        Play.HostNewGame();
        Play.Run("key D down", "frames 24", "key D up", "key E down", "frames 1", "key E up", "frames 5"); // the Revolver: saved
        Hit(100);
        // The fatal hit is followed by a grace window: after 60 frames the menu is still hidden,
        // and after 60 + 150 = 210 frames it shows.
        Play.Frames(60);
        Assert.False(GameOverMenu.I.gameObject.activeSelf); // a time jump could still save Player 1
        Play.Frames(150);
        Assert.True(GameOverMenu.I.gameObject.activeSelf);
        Assert.True(GameOverMenu.I.GetComponent<Animation>().isPlaying);

        Play.Run("click Retry", "frames 200");
        Assert.False(GameOverMenu.I.gameObject.activeSelf);
        var pawn = PlayerController.LocalPlayerContr.Pawn;
        Assert.True(pawn.IsAlive);
        Assert.Equal(1f, Hud<Slider>("PlayerHealthSlider").value);
        // The weapon comes from the save, but the position is the spawn point (-2, 0), not the
        // spot where the Revolver was picked up.
        Assert.Equal(new Vector2(-2, 0), (Vector2)pawn.transform.position);
        Assert.Equal("Revolver", pawn.EquippedWeapon.PrefabName);
        Assert.Equal("Chapter_1_JAIL", SceneManager.GetActiveScene().name);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void RetryOfANewGameNotYetSavedReloadsThatGameNotAnOlderSave()
    {
        Play.StartWithSave("Shotgun"); // an older game's save
        Play.Run("click Play", "click Host", "click New", "frames 200");
        Hit(100);
        // The same 210 frames that bring up the game-over menu in the test above.
        Play.Frames(210);

        Play.Run("click Retry", "frames 200");
        var pawn = PlayerController.LocalPlayerContr.Pawn;
        Assert.True(pawn.IsAlive);
        Assert.Equal(new Vector2(-2, 0), (Vector2)pawn.transform.position);
        // No weapon shows that Retry reloaded this new game and not the older Shotgun save.
        Assert.Null(pawn.EquippedWeapon);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void HudShowsHealthTimePowerAndTimeMode()
    {
        Play.HostNewGame();
        var health = Hud<Slider>("PlayerHealthSlider");
        var damaged = Hud<Slider>("PlayerHealthSlider_Damaged");
        var power = Hud<Image>("TimeBarCircle");
        var mode = Hud<TMP_Text>("TimeModeText");
        Assert.True(Play.Find("PlayerHealth") && Play.Find("Time"));
        Assert.Equal(1f, health.value);
        Assert.Equal("SYNCHED", mode.text);

        Hit(5);
        Play.Frames(2);
        // Hit(5) halves the health; with the bar mapping 0.15 + 0.086 * bars / 2 used in
        // PlayerTests, 10 bars give 0.15 + 0.43 = 0.58.
        Assert.Equal(0.58f, health.value, 3); // 10 of 20 bars
        Assert.Equal(1f, damaged.value);      // the lost part shows for a second, then drains
        Play.Frames(120);
        // After 120 frames the damaged slider has drained down to the health slider's value.
        Assert.Equal(0.58f, damaged.value, 3);

        var before = power.fillAmount;
        // One Q press jumps back in time, which switches the mode text and spends time power.
        Play.Run("key Q down", "frames 1", "key Q up", "frames 2");
        Assert.Equal("DESYNCHED", mode.text);
        Assert.True(power.fillAmount < before);
        Assert.Equal("Desync", Hud<Image>("TimeModeImage").sprite.name);
        Play.Run("key Q down", "frames 1", "key Q up");
        Assert.True(Hud<Animation>("NotEnoughTimePower").isPlaying); // 150 ticks a jump, less left
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void ClientRetryWaitsForTheHostAndIsUsableAtTheNextGameOver()
    {
        Play.Start(); // not hosting: the menu handles the host's GameOverMessages as a joined client
        var menu = GameOverMenu.I;
        menu.OnGameOverMessage(new GameOverMenu.GameOverMessage(true));
        Play.Frames(1);
        Assert.True(menu.gameObject.activeSelf);
        Play.Run("click Retry");
        // On a client, Retry only disables the button; the menu stays open until the host's next
        // message.
        Assert.False(menu.Retry.interactable);

        menu.OnGameOverMessage(new GameOverMenu.GameOverMessage(false)); // the host retried
        Assert.False(menu.gameObject.activeSelf);
        menu.OnGameOverMessage(new GameOverMenu.GameOverMessage(true));
        // A new game-over message enables Retry again, so the earlier click does not leave it
        // disabled.
        Assert.True(menu.Retry.interactable);
    }
}
