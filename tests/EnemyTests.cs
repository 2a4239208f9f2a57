using System.Collections.Generic;
using System.Linq;
using Desynched.AI;
using Desynched.Interact;
using Desynched.Player;
using Desynched.Projectiles;
using Desynched.Units.Enemies;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Enemies act through their state machines: grunt, charger, drone, turret; their deaths.</summary>
public class EnemyTests
{
    /// <summary>Spawns an enemy controller prefab at a point, as a room's EnemyWaveSpawner does.</summary>
    static StateController Spawn(string prefab, float x, float y)
    {
        var go = Object.Instantiate(Resources.Load<GameObject>("NetworkPrefabs/AI/" + prefab));
        go.transform.position = new Vector3(x, y, 0);
        NetworkServer.Spawn(go);
        return go.GetComponent<StateController>();
    }

    static Transform Player1 => PlayerController.LocalPlayerContr.Pawn.transform;

    /// <summary>Runs frames and gives the states the controller went through, in order.</summary>
    static List<string> States(StateController controller, int frames)
    {
        var states = new List<string>();
        for (int i = 0; i < frames; i++)
        {
            Play.Frames(1);
            if (states.LastOrDefault() != controller.currentState.name) states.Add(controller.currentState.name);
        }
        return states;
    }

    static DebugProjectile[] Shots(StateController controller) =>
        Object.FindObjectsOfType<DebugProjectile>().Where(p => p.GetIsPresentObject() && p.Instigator == controller.Pawn.gameObject).ToArray();

    [Fact]
    public void GruntChasesShootsAndReloads()
    {
        Play.HostNewGame();
        var grunt = Spawn("AI_Grunt", 8, 0);   // 10 units east of Player 1: in aggro range, out of attack range

        Assert.Equal(new[] { "G_Patrol", "G_Chase", "G_Attack", "G_Reload", "G_Chase" }, States(grunt, 240).Take(5));
        Assert.Equal(3, grunt.patrolPointList.Count);
        Assert.All(grunt.patrolPointList, p => Assert.True(Vector2.Distance(p, new Vector2(8, 0)) <= 4));
        Assert.True(Play.Find("PlayerHealthSlider").GetComponent<Slider>().value < 1);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void AttackRangeAndLineOfSightSeesANearPlayerAndNoneWhenNoneIsTracked()
    {
        Play.HostNewGame();
        var grunt = Spawn("AI_Grunt", -2, 3);   // 3 units north of Player 1
        var decision = ScriptableObject.CreateInstance<AttackRangeANDLoSDecision>();
        Assert.False(decision.Decide(grunt, 0));   // no player tracked before its first tick: threw

        // Once it aims at Player 1 it sees him (its own shots in flight may hide him later); it
        // never did: the second ray started past a player this near.
        Assert.Contains(Enumerable.Range(0, 30), _ => { Play.Frames(1); return decision.Decide(grunt, 0); });
    }

    [Fact]
    public void InmateChargeHitsWithKnockback()
    {
        Play.HostNewGame();
        var inmate = Spawn("AI_Inmate", 7, 0);

        Assert.Equal(new[] { "I_Chase", "I_WindUp", "I_Charge", "I_Recover" }, States(inmate, 200));
        Assert.True(inmate.Pawn.transform.position.x < 0);   // charged 3+ units from where it wound up
        Assert.Equal(0.8f, PlayerController.LocalPlayerContr.Pawn.EntityHealth.PercentHealth, 3);
        Assert.True(Player1.position.x < -4.5f);   // knocked back 3 units west from (-2, 0)
        Assert.False(((Enemy_Inmate)inmate.Pawn).IsCharging);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void DroneCirclesPlayerOneAndShoots()
    {
        Play.HostNewGame();
        var drone = Spawn("AI_Drone", 8, 0);
        Vector2 Offset() => drone.Pawn.transform.position - Player1.position;

        Play.Frames(60);
        float turned = 0;
        for (int i = 0; i < 240; i++)
        {
            var before = Offset();
            Play.Frames(1);
            turned += Vector2.Angle(before, Offset());
            Assert.InRange(Offset().magnitude, 5f, 11f);
        }
        Assert.True(turned > 20);
        Assert.Equal("D_Circle", drone.currentState.name);
        Assert.NotEmpty(Shots(drone));
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void TurretShootsOnlyWhileSwitchedOn()
    {
        Play.HostNewGame();
        var turret = Play.Find("Turret").GetComponent<StateController>();
        var lever = Play.Find("Lever_Turret").GetComponent<Lever>();   // its events call EnableAutoTurrets
        Play.Frames(30);
        Assert.Empty(Shots(turret));

        lever.OnInteract(true, PlayerController.LocalPlayerContr.Pawn);
        Play.Frames(30);
        Assert.Equal("T_On", turret.currentState.name);
        Assert.InRange(Shots(turret).Length, 3, 8);
        Assert.All(Shots(turret), s => Assert.True(s.transform.position.y < 8));
        Assert.Equal(new Vector3(60, 8, 0), turret.Pawn.transform.position);

        turret.customShootDirection = ShootDirectionEnum.RIGHT;
        Play.Frames(15);
        Assert.Contains(Shots(turret), s => s.transform.position.x > 62 && Mathf.Abs(s.transform.position.y - 8) < 1);   // was NaN: aimed at right * infinity

        lever.OnInteract(true, PlayerController.LocalPlayerContr.Pawn);
        var count = Shots(turret).Length;
        Play.Frames(30);
        Assert.Equal(count, Shots(turret).Length);
        Assert.Equal("T_Off", turret.currentState.name);
    }

    [Fact]
    public void EnemyDeathRaisesOnPawnDeath()
    {
        Play.HostNewGame();
        Play.Run("key D down", "frames 24", "key D up", "key E down", "frames 2", "key E up", "mouse 1900 540", "frames 5"); // takes the Revolver at (1, 0)
        var turret = Spawn("AI_Turret", 3, 0);   // switched off: a still target with 6 health
        var deaths = new List<bool>();
        turret.OnPawnDeath += deaths.Add;

        for (int i = 0; i < 6; i++) Play.Run("button 0 down", "frames 2", "button 0 up", "frames 18");

        Assert.Equal(new[] { true }, deaths);
        Assert.False(turret.Pawn.IsAlive);
        Assert.Null(turret.Pawn.EquippedWeapon);
        turret.GetComponent<EnableAutoTurrets>().ActivateTurret();
        Play.Frames(30);
        Assert.Empty(Shots(turret));
    }
}
