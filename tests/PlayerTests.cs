using System.Linq;
using Desynched.Health;
using Desynched.Player;
using Desynched.Projectiles;
using Desynched.Units;
using Desynched.Weapons;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Player 1 moves, aims, shoots, melees, reloads, takes damage, dies and comes back.</summary>
public class PlayerTests
{
    static int Shots() => Object.FindObjectsOfType<DebugProjectile>().Count(p => p.GetIsPresentObject());

    [Fact]
    public void WalkingShootingAndMeleeDamageAnEnemy()
    {
        var pawn = Play.HostWithRevolver();
        Assert.Equal(0, pawn.transform.position.x, 1);
        Assert.Equal("Revolver", pawn.EquippedWeapon.PrefabName);

        var enemy = Play.Enemy(2, 0);
        var bar = Build.Slider("HealthBar", enemy.transform);
        Build.Set(enemy, "HealthBarSlider", bar);
        Play.Run("button 0 down", "frames 2", "button 0 up", "frames 15");
        Assert.Equal(0.8f, enemy.PercentHealth, 3);
        Assert.Equal(0.8f, bar.value, 3);
        var shot = Object.FindObjectsOfType<DebugProjectile>().Single(p => p.GetIsPresentObject());
        Assert.False(shot.IsActive);

        Play.Run("key D down", "frames 12", "key D up", "button 1 down", "frames 2", "button 1 up", "frames 2"); // melee reaches 2 units ahead
        Assert.Equal(0.4f, enemy.PercentHealth, 3);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void ReloadFadesTheReloadBarInAndFillsIt()
    {
        var pawn = Play.HostWithRevolver();
        var gun = (Gun_Base)pawn.EquippedWeapon;
        var bar = pawn.GetComponentInChildren<ReloadBar>();
        var group = bar.GetComponent<CanvasGroup>();
        var slider = bar.GetComponentInChildren<Slider>();

        Play.Run("key R down", "frames 6", "key R up");
        Assert.True(gun.IsReloading);
        Assert.InRange(group.alpha, 0.2f, 0.8f); // 0.1 s into a 0.2 s fade
        Play.Run("frames 24");
        Assert.Equal(1f, group.alpha);
        Assert.InRange(slider.value, 0.3f, 0.7f);
        Play.Run("frames 45");
        Assert.False(gun.IsReloading);
        Assert.Equal(0f, group.alpha);
        Assert.Equal(0f, slider.value);
        Assert.Empty(StandIn.Errors);
    }

    /// <summary>Gives the pawn a new weapon of that kind, as a pickup does.</summary>
    static Gun_Base Equip(Pawn pawn, string name)
    {
        var weapon = Object.Instantiate(Resources.Load<GameObject>("NetworkPrefabs/Weapons/" + name));
        NetworkServer.Spawn(weapon);
        pawn.EquipWeapon(weapon.GetComponent<Weapon_Base>());
        return (Gun_Base)pawn.EquippedWeapon;
    }

    [Fact]
    public void EachGunFiresByItsRulesAndShotsStopAtWalls()
    {
        var pawn = Play.HostWithRevolver();
        var revolver = (Gun_Base)pawn.EquippedWeapon;
        var wall = Build.Go("Wall", null, 4, 0).Add<BoxCollider2D>();
        wall.size = new Vector2(1, 10);

        Play.Run("button 0 down", "frames 30", "button 0 up", "frames 1"); // manual: one shot per click
        Assert.Equal(1, Shots());
        for (int i = 0; i < 6; i++) Play.Run("button 0 down", "frames 2", "button 0 up", "frames 16");
        Assert.Equal(6, Shots()); // the 7th click finds the magazine empty and reloads
        Assert.True(revolver.IsReloading);
        Assert.All(Object.FindObjectsOfType<DebugProjectile>(), p => Assert.False(p.IsActive));
        Assert.All(Object.FindObjectsOfType<DebugProjectile>(), p => Assert.True(p.transform.position.x < 3.8f));

        Equip(pawn, "Shotgun");
        Play.Run("frames 2", "button 0 down", "frames 2", "button 0 up");
        Assert.Equal(6 + 5, Shots()); // five pellets a shot

        Equip(pawn, "MachineGun");
        Play.Run("frames 2", "button 0 down", "frames 30", "button 0 up");
        Assert.InRange(Shots() - 11, 5, 7); // automatic: one shot each 0.08 s while held
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void AtZeroHealthThePawnDiesAndAJumpBackRevivesIt()
    {
        Play.HostNewGame();
        Play.Frames(150); // time power for one jump back
        var healthBar = Play.Find("PlayerHealthSlider").GetComponent<Slider>();
        var pawn = PlayerController.LocalPlayerContr.Pawn;
        var enemy = Play.Enemy(5, 0);
        Play.Frames(2);

        StatusEffect.TryDealDamage(new StatusEffect { Damage = 4 }, enemy.Pawn, pawn.EntityHealth); // an enemy's hit
        Play.Frames(40); // past the 0.5 s of invulnerability
        Assert.Equal(0.6f, pawn.EntityHealth.PercentHealth, 3);
        Assert.Equal(0.6f, ((Pawn)pawn.GetSyncObject()).EntityHealth.PercentHealth, 3); // and the sync copy that records this timeline
        Assert.Equal(0.15f + 0.086f * 12 / 2, healthBar.value, 3); // 12 of 20 bars
        StatusEffect.TryDealDamage(new StatusEffect { Damage = 6 }, enemy.Pawn, pawn.EntityHealth);
        Play.Frames(2);
        Assert.False(pawn.IsAlive);
        Assert.Equal(0.15f, healthBar.value, 3);
        Play.Run("key D down", "frames 12", "key D up");
        Assert.Equal(0, pawn.transform.position.x + 2, 2); // the dead don't walk

        Play.Run("key Q down", "frames 2", "key Q up", "frames 5"); // back to before both hits
        Assert.True(pawn.IsAlive);
        Assert.Equal(1f, pawn.EntityHealth.PercentHealth);
        Assert.False(Desynched.Menu.GameOverMenu.I.gameObject.activeSelf);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void AShotFiredInThePastHurtsTheEnemyOnce()
    {
        var pawn = Play.HostWithRevolver();
        var enemy = Play.Enemy(2.5f, 0);
        Play.Run("frames 200", "key Q down", "frames 2", "key Q up", "frames 10"); // back to when the enemy already stood there
        Play.Run("button 0 down", "frames 2", "button 0 up", "frames 30");
        Assert.Equal(0.8f, enemy.PercentHealth, 3); // the shot's present path and its past path are one hit
        Assert.Empty(StandIn.Errors);
    }
}
