using System.Linq;
using Desynched.Health;
using Desynched.Player;
using Desynched.Projectiles;
using Desynched.Time;
using Desynched.Units;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>Time jump (Q), bullet time (Space), the resync to the present, and a shot fired in the past.</summary>
public class TimeTests
{
    static PlayerController Player => PlayerController.LocalPlayerContr;
    static Pawn Pawn => Player.Pawn;

    /// <summary>Runs frames until global time is Synch again; asserts it is, within max frames.</summary>
    static void FramesUntilSynch(int max)
    {
        for (int i = 0; i < max && TimeManager.TimeMode != TimeMode.Synch; i++) Play.Frames(1);
        Assert.Equal(TimeMode.Synch, TimeManager.TimeMode);
        Assert.Equal(TimeMode.Synch, Pawn.GetTimeMode());
        Assert.Equal(TimeManager.referenceTick, TimeManager.syncTick);
        Assert.Equal(TimeManager.referenceTick, TimeManager.desyncTick);
        Assert.Equal(1f, TimeManager.desyncTimeScale);
    }

    [Fact]
    public void TimeJumpPutsThePawnBackGivesBackLaterDamageAndResyncs()
    {
        Play.HostNewGame();
        Play.Run("frames 40", "key D down", "frames 24", "key D up");   // time power over 150 (it starts at 0, +1 a fixed step)
        Assert.Equal(0, Pawn.transform.position.x, 0);
        var health = Pawn.GetComponent<PlayerHealth>();
        var shooter = new GameObject("Shooter") { tag = "Enemy" };
        NetworkServer.Spawn(DebugProjectile.Create(new Vector2(3, 0), new Vector2(-15, 0), shooter, new StatusEffect { Damage = 2 }, TimeMode.Synch).gameObject);
        Play.Frames(15);
        Assert.Equal(0.8f, health.PercentHealth, 3);
        int power = Player.TimePowerCurrent;

        Play.Run("key Q down", "frames 1", "key Q up");
        Assert.Equal(new Vector2(-2, 0), (Vector2)Pawn.transform.position);   // 150 ticks back: before the walk
        Assert.Equal(1f, health.PercentHealth, 3);                            // the hit, after the jump tick, is given back
        Assert.Equal(TimeMode.Desynch, TimeManager.TimeMode);
        Assert.Equal(TimeMode.Desynch, Pawn.GetTimeMode());
        Assert.Equal(TimeManager.syncTick - 150, TimeManager.desyncTick);
        Assert.InRange(Player.TimePowerCurrent, power - 150, power - 149);

        power = Player.TimePowerCurrent;
        Play.Run("frames 1", "key Q down", "frames 1", "key Q up");           // under 150 power: no jump, the HUD warns
        Assert.True(Play.Find("NotEnoughTimePower").GetComponent<Animation>().isPlaying);
        Assert.Equal(power, Player.TimePowerCurrent);

        FramesUntilSynch(900);
        Assert.Equal(0.8f, health.PercentHealth, 3);                          // the past reached the hit again: it counts once
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void BulletTimeSlowsThePlayersTimelineDrainsPowerAndResyncsOnRelease()
    {
        Play.HostNewGame();
        int power = Player.TimePowerCurrent;
        Play.Run("key Space down", "frames 120");                             // 100 fixed steps
        Assert.Equal(TimeMode.Desynch, TimeManager.TimeMode);
        Assert.Equal(TimeMode.Desynch, Pawn.GetTimeMode());
        Assert.Equal(1f, TimeManager.syncTimeScale);
        Assert.Equal(0.6f, TimeManager.desyncTimeScale, 2);                   // DesyncSpeed 0.2 less a second
        Assert.True(TimeManager.desyncTick < TimeManager.syncTick - 10);
        Assert.InRange(Player.TimePowerCurrent, power - 100, power - 70);     // 1 a step, none regained once behind the present

        Play.Run("key Space up");
        FramesUntilSynch(900);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void AShotFiredInThePastIsSimulatedIntoThePresent()
    {
        Play.HostNewGame();
        var wall = Build.Go("Wall", null, -2, -3, "Default");                 // a static collider south of the spawn
        wall.Add<BoxCollider2D>().size = new Vector2(4, 1);
        wall.Add<TimePhysicsObject2D>("TimePhysicsObject2DType", TimePhysicsObject2DType.Static);
        Play.Run("key D down", "frames 24", "key D up", "key E down", "frames 2", "key E up",   // the Revolver at (1,0)
            "frames 30", "key Q down", "frames 1", "key Q up", "mouse 960 0", "frames 2");      // back to (-2,0), aim south
        int desyncTick = TimeManager.desyncTick;
        Play.Run("button 0 down", "frames 1", "button 0 up");

        var shots = Object.FindObjectsOfType<DebugProjectile>();
        var present = shots.Single(p => p.GetIsPresentObject());
        var past = shots.Single(p => p.GetIsDesyncCopy());
        // The present shot ran at once from the past tick towards the present and met the wall there.
        Assert.False(present.IsActive);
        Assert.Equal(-2.35f, present.transform.position.y, 0.3f);
        Assert.InRange(present.TimeObjectTickData.lastActiveTick, desyncTick + 1, TimeManager.syncTick);
        // The past shot replays that path as the player's timeline goes on, and ends at the wall too.
        Assert.True(past.IsActive);
        for (int i = 0; i < 600 && TimeManager.desyncTick <= present.TimeObjectTickData.lastActiveTick; i++) Play.Frames(1);
        Assert.False(past.IsActive);
        Assert.Equal(-2.35f, past.transform.position.y, 0.3f);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void AShotsPastCopyDoesNotEndItOnItsFirstTick()
    {
        Play.HostWithRevolver();
        Play.Run("mouse 960 1000", "frames 5", "button 0 down", "frames 1", "button 0 up", "frames 10");   // north, over the shooter's own past copy
        var shot = Object.FindObjectsOfType<DebugProjectile>().Single(p => p.GetIsPresentObject());
        Assert.True(shot.IsActive);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void APresentHitReplayedByTheShotsPastCopyCountsOnce()
    {
        Play.HostWithRevolver();
        var health = Play.Enemy(4, 0);
        for (int i = 0; i < 2; i++) Play.Run("button 0 down", "frames 1", "button 0 up", "frames 40");
        Assert.Equal(0.6f, health.PercentHealth, 3);

        Play.Run("key Q down", "frames 1", "key Q up");   // back before both hits, which the shots' past copies meet again
        FramesUntilSynch(900);
        Assert.Equal(0.6f, health.PercentHealth, 3);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void AHitInThePastKeepsTheLaterHits()
    {
        Play.HostWithRevolver();
        var enemy = Play.Enemy(2.5f, 0);
        Play.Frames(200);
        for (int i = 0; i < 4; i++) Play.Run("button 0 down", "frames 1", "button 0 up", "frames 20");
        Assert.Equal(0.2f, enemy.PercentHealth, 3);

        Play.Run("key Q down", "frames 1", "key Q up", "frames 30");            // back before the four shots,
        Play.Run("button 1 down", "frames 1", "button 1 up", "frames 5");       // a melee hit (2) on the enemy's past:
        Assert.Equal(0f, enemy.PercentHealth, 3);                                 // the third shot after it now kills
        Assert.False(enemy.Pawn.IsAlive);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void DeathAndReviveAreRaisedOncePerChange()
    {
        Play.HostWithRevolver();
        var enemy = Play.Enemy(2.5f, 0).Pawn;
        var deaths = new System.Collections.Generic.List<(string, bool)>();
        enemy.OnDeath += died => deaths.Add(("enemy", died));
        Pawn.OnDeath += died => deaths.Add(("player", died));
        Play.Frames(200);
        StatusEffect.TryDealDamage(new StatusEffect { Damage = 10 }, Pawn, enemy.EntityHealth);
        int diedAt = enemy.TimeObjectTickData.tickDiedAt;
        Play.Frames(20);
        StatusEffect.TryDealDamage(new StatusEffect { Damage = 10 }, Pawn, Pawn.EntityHealth);
        Play.Run("frames 2", "key Q down", "frames 1", "key Q up", "frames 10");   // the jump revives Player 1,
        Play.Run("button 0 down", "frames 1", "button 0 up", "frames 30");        // whose shot kills the enemy earlier
        Assert.True(enemy.TimeObjectTickData.tickDiedAt < diedAt);
        Assert.Equal(new[] { ("enemy", true), ("player", true), ("player", false) }, deaths);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void AnErasedShotsHitIsGoneWhenItsTargetDiesBeforeIt()
    {
        Play.HostWithRevolver();
        var enemy = Play.Enemy(4, 0).Pawn;
        Play.Run("button 0 down", "frames 1", "button 0 up", "frames 30");
        var shot = Object.FindObjectsOfType<DebugProjectile>().Single(p => p.GetIsPresentObject());
        int hitTick = shot.TimeObjectTickData.lastActiveTick;
        shot.EraseExistence();                 // as its shooter's death before the shot erases it
        enemy.Death(true, hitTick - 1);        // as a hit from the past kills the enemy before the shot's hit
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void AWeaponsCooldownRunsOnceScaledInASlowTimeline()
    {
        Play.HostWithRevolver();
        Play.Run("mouse 960 0", "frames 5", "button 0 down", "frames 1", "button 0 up", "frames 1");
        Play.Run("key Q down", "frames 1", "key Q up", "frames 42");   // the past starts still and speeds up: 0.25 s of it by now
        Play.Run("button 0 down", "frames 1", "button 0 up", "frames 2");
        Assert.Equal(2, Object.FindObjectsOfType<DebugProjectile>().Count(p => p.GetIsPresentObject()));
        Assert.Empty(StandIn.Errors);
    }
}
