using System.Collections;
using System.IO;
using System.Linq;
using Desynched.AI;
using Desynched.DebugUtils;
using Desynched.Health;
using Desynched.Player;
using Desynched.Units;
using Desynched.Weapons;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Build;

/// <summary>The remaining components, each on the plain objects a scene would give it.</summary>
public class ComponentTests
{
    /// <summary>A fresh engine with the game's Resources and scenes registered, no scene loaded.</summary>
    static void Fresh()
    {
        Program.RealTime = false;
        // Reset runs before Setup so that registration happens in a cleared state rather than one
        // left over from a previous test.
        StandIn.Reset();
        Game.Setup();
    }

    /// <summary>
    /// GetField only sees fields declared on the runtime type, so a private field of a base class
    /// gives null and GetValue then throws; the cast also throws if the field's type is not exactly
    /// T, because a boxed int unboxes only as int.
    /// </summary>
    static T Private<T>(object target, string field) =>
        (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    [Fact]
    public void AIBaseCountsHostileUnitsInItsTriggerRange()
    {
        Fresh();
        var enemy = Go("Enemy", tag: "Enemy");
        var range = enemy.Add<CircleCollider2D>();
        range.radius = 3;
        range.isTrigger = true;
        var ai = enemy.Add<AI_Base>("rangeCollider", range);
        GameObject Walker(string name, string tag)
        {
            var go = Go(name, x: -6, tag: tag);
            go.Add<Rigidbody2D>().velocity = new Vector2(6, 0);
            go.Add<CircleCollider2D>().radius = 0.4f;
            return go;
        }
        var player = Walker("Player", "Player");
        Walker("OtherEnemy", "Enemy");

        // 50 frames at 6 units/s move each walker 5 units, from x = -6 to x = -1, which means 60
        // frames make a second.
        Play.Frames(50); // both at x = -1
        // Both walkers overlap the trigger, but only the one tagged Player is listed, not the one
        // tagged Enemy.
        Assert.Equal(new[] { player }, ai.playersInRange);
        Play.Frames(50); // both at x = 4: out of range
        Assert.Empty(ai.playersInRange);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void RevolverAttackFiresAlongTheShootersFacingOncePerCooldown()
    {
        Fresh();
        var bullet = Prefab("Bullet");
        bullet.Add<Rigidbody2D>();
        var shooter = Prefab("Shooter");
        var holder = Go("WeaponHolder", shooter.transform);
        Go("ShotSpawn", holder.transform, 1, 0);
        shooter.Add<AI_Attack_Revolver>("projectilePrefab", bullet, "projectileSpeed", 500f);
        // The 90 degree turn about z points the shooter's right along +y, so ShotSpawn's local (1,
        // 0) lands at (2, 0) + (0, 1) = (2, 1), the position checked below.
        AI_Attack_Base attack = Object.Instantiate(shooter, new Vector3(2, 0), Quaternion.Euler(0, 0, 90)).GetComponent<AI_Attack_Revolver>();
        Play.Frames(1);

        attack.PrimaryAttack();
        attack.PrimaryAttack();
        // The second call in the same frame adds no bullet because the cooldown blocks it.
        var shot = Assert.Single(Object.FindObjectsOfType<Rigidbody2D>());
        Assert.True(Vector2.Distance(new Vector2(2, 1), shot.transform.position) < 0.001f);
        Play.Frames(1);
        Assert.True(shot.velocity.y > 0 && Mathf.Abs(shot.velocity.x) < 0.001f);

        Play.Frames(20);
        // After 21 frames without a shot the cooldown is over, so this call fires a second bullet.
        attack.PrimaryAttack();
        Assert.Equal(2, Object.FindObjectsOfType<Rigidbody2D>().Length);
    }

    [Fact]
    public void WeaponInventoryHoldsEachKindOnceAndWrapsTheSelection()
    {
        Fresh();
        Weapon_Base Weapon(string name) => Object.Instantiate(Resources.Load<GameObject>("NetworkPrefabs/Weapons/" + name)).GetComponent<Weapon_Base>();
        var inventory = Go("Inventory").Add<WeaponInventory>();
        var revolver = Weapon("Revolver");
        var shotgun = Weapon("Shotgun");
        var machineGun = Weapon("MachineGun");

        Assert.True(inventory.TryAddWeaponToInventory(revolver));
        Assert.True(inventory.TryAddWeaponToInventory(shotgun));
        // A second Revolver instance is refused, because the inventory checks the kind of weapon,
        // not the object.
        Assert.False(inventory.TryAddWeaponToInventory(Weapon("Revolver")));
        Assert.True(inventory.TryAddWeaponToInventory(machineGun));
        Assert.True(inventory.HasWeapon("Shotgun"));
        Assert.False(inventory.HasWeapon("DroneGun"));

        Assert.Same(revolver, inventory.GetCurrentWeapon());
        // Stepping back from the first slot wraps to the last one, machineGun; two steps forward
        // then go from slot 2 to 0 to 1, which is shotgun.
        inventory.ChangeSelection(false);
        Assert.Same(machineGun, inventory.GetCurrentWeapon());
        inventory.ChangeSelection(true);
        inventory.ChangeSelection(true);
        Assert.Same(shotgun, inventory.GetCurrentWeapon());
    }

    [Fact]
    public void SimpleMoveTurnsTheAxesIntoVelocity()
    {
        Fresh();
        Go("Camera", tag: "MainCamera").Add<Camera>().orthographic = true;
        var move = Go("Mover").Add<SimpleMove>("Speed", 4f);
        Play.Run("key D down", "key W down", "frames 1");
        // D and W together give the diagonal (1, 1) scaled to length Speed, which is (4, 4)/√2,
        // about (2.83, 2.83), and not (4, 4).
        Assert.Equal(new Vector2(4, 4) / Mathf.Sqrt(2), move.GetComponent<Rigidbody2D>().velocity);
        Play.Run("key D up", "key W up", "key LeftArrow down", "frames 1");
        Assert.Equal(new Vector2(-4, 0), move.GetComponent<Rigidbody2D>().velocity);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void PhysicsTestObjectsMoveOverlapAndBuildTheSimulationScene()
    {
        Fresh();
        var mover = Go("Mover", x: -3);
        mover.Add<Rigidbody2D>();
        mover.Add<CircleCollider2D>().radius = 0.5f;
        var physicsObject = mover.Add<TestPhysicsObject>("Speed", 3f);
        var check = Go("Check").Add<CollisionTest2D>("Radius", 0.5f, "LayerMask", (LayerMask)LayerMask.GetMask("Default"));

        // Ten frames at 3 units/s take the mover only from x = -3 to x = -2.5, which is still too
        // far to reach the check's 0.5 radius.
        Play.Frames(10);
        Assert.Equal(0, Private<int>(check, "collisionCount"));
        Play.Frames(50); // the mover at x = 0
        Assert.Equal(1, Private<int>(check, "collisionCount"));
        Assert.Same(mover.GetComponent<Collider2D>(), Private<Collider2D[]>(check, "results")[0]);

        physicsObject.Simulate();
        Assert.True(SceneManager.GetSceneByName("PhysicSimulationScene").IsValid());
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void DetectingUILogsTheGraphicsUnderTheHeldMouse()
    {
        Fresh();
        var canvas = Canvas("Canvas");
        canvas.transform.position = new Vector3(960, 540);
        canvas.Add<EventSystem>();
        canvas.Add<DetectingUI>();
        Ui("Target", canvas.transform, 0, 0, 200, 100).Add<Image>();
        var log = new StringWriter();
        var stdout = System.Console.Out;
        System.Console.SetOut(log);
        try
        {
            // Two lines are expected: one hit for each of the two frames the button is held over
            // the target, and nothing for the press at (100, 100), which is off the image.
            Play.Run("mouse 960 540", "frames 1", "button 0 down", "frames 2", "button 0 up", "frames 1", "mouse 100 100", "button 0 down", "frames 1");
        }
        finally { System.Console.SetOut(stdout); }
        Assert.Equal(new[] { "Hit Target", "Hit Target" }, log.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void CoroutineRunnerRunsACoroutineAcrossSceneLoadsAndThenGoes()
    {
        Fresh();
        SceneManager.LoadScene("LoadScreen");
        Play.Frames(1);
        var steps = 0;
        IEnumerator Routine()
        {
            steps++;
            yield return new WaitForSeconds(0.5f);
            steps++;
        }
        // RunCoroutine runs the routine up to its first yield at once, which is why steps is
        // already 1.
        CoroutineRunner.RunCoroutine(Routine());
        Assert.Equal(1, steps);
        SceneManager.LoadScene("MainMenu");
        Play.Frames(20);
        // 20 frames is a third of a second, short of the 0.5 s wait, so the runner object has to
        // survive the MainMenu load.
        Assert.True(GameObject.Find("runner"));
        Play.Frames(20);
        // By 40 frames the wait is over, the second step has run, and no object named runner is
        // left.
        Assert.Equal(2, steps);
        Assert.False(GameObject.Find("runner"));
    }

    [Fact]
    public void DebugPawnStartActiveActivatesThePawn()
    {
        Fresh();
        var prefab = Resources.Load<GameObject>("NetworkPrefabs/Players/Cowboy");
        Assert.False(Object.Instantiate(prefab).GetComponent<Pawn>().IsActive);
        // The component is added to the prefab asset itself, so only instances made after this
        // line carry it.
        prefab.AddComponent<Debug_PawnStartActive>();
        Assert.True(Object.Instantiate(prefab).GetComponent<Pawn>().IsActive);
    }

    [Fact]
    public void EnemySpawnerSpawnsAnEnemyAtARandomChildPoint()
    {
        Play.HostNewGame();
        var prefab = Prefab("Spawner");
        prefab.Add<NetworkIdentity>();
        var points = Go("SpawnPoints", prefab.transform);
        Go("A", points.transform, 0, 0);
        Go("B", points.transform, 6, 0);
        prefab.Add<EnemySpawner>("spawnPointParent", points.transform);
        var spawner = Object.Instantiate(prefab, new Vector3(-40, 30), Quaternion.identity).GetComponent<EnemySpawner>();
        NetworkServer.Spawn(spawner.gameObject);

        // A fixed seed makes the four random choices repeatable; the Distinct check below needs
        // both points to have been picked.
        Random.InitState(2);
        var grunt = Resources.Load<GameObject>("NetworkPrefabs/AI/AI_Grunt");
        for (int i = 0; i < 4; i++) spawner.SpawnEnemy(grunt);
        var spawned = Object.FindObjectsOfType<StateController>().Where(c => c.name == "AI_Grunt(Clone)").ToArray();
        Assert.Equal(4, spawned.Length);
        Assert.All(spawned, c => Assert.True(c.netId != 0 && c.Pawn.transform.position == c.transform.position));
        // Spawn points at local (0, 0) and (6, 0) under a spawner placed at (-40, 30) give world
        // positions (-40, 30) and (-34, 30).
        Assert.Equal(new[] { new Vector2(-40, 30), new Vector2(-34, 30) }, spawned.Select(c => (Vector2)c.transform.position).Distinct().OrderBy(p => p.x));
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void SimplePatrolWalksItsPawnAlongThePathAndBack()
    {
        Play.HostNewGame();
        var prefab = Prefab("Patrol");
        prefab.Add<NetworkIdentity>();
        prefab.Add<AIPawnControllerSimplePatrol>("PrefabName", "Enemy_Grunt", "PatrolPath", new[] { new Vector3(-40, 30), new Vector3(-34, 30) });
        var patrol = Object.Instantiate(prefab).GetComponent<AIPawnControllerSimplePatrol>();
        NetworkServer.Spawn(patrol.gameObject);
        var pawn = patrol.Pawn.transform;
        Assert.Equal(new Vector2(-40, 30), (Vector2)pawn.position);

        Play.Frames(60); // 3 units/s for 1 s
        Assert.InRange(pawn.position.x, -38f, -37f);
        var furthest = pawn.position.x;
        // Play.Frames sits in the loop's iterator, so each pass reads the position before
        // advancing a frame; 120 passes make two seconds.
        for (int i = 0; i < 120; i++, Play.Frames(1)) furthest = Mathf.Max(furthest, pawn.position.x);
        Assert.InRange(furthest, -34.2f, -33.9f); // the end of the path, then back
        // Starting from -37, the pawn covers the last 3 units to -34 in 60 frames, then walks 3
        // units back in the remaining 60.
        Assert.InRange(pawn.position.x, -37.5f, -36.5f);
        Assert.Equal(30f, pawn.position.y, 2);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void BleedDamagesThroughEntityHealthEveryFiftyTicksUntilItEnds()
    {
        Play.HostNewGame();
        var pawn = (PlayerPawn)PlayerController.LocalPlayerContr.Pawn;
        var health = pawn.GetComponent<EntityHealth>();
        Assert.True(StatusEffect.TryDealDamage(new StatusEffect { IStatusEffect = new StatusEffect_Bleed(120, 1) }, pawn, health));
        var start = pawn.CurrentTick;
        float HealthAfter(int ticks)
        {
            while (pawn.CurrentTick < start + ticks) Play.Frames(1);
            return health.PercentHealth * PlayerHealth.PlayerStartHealth;
        }

        // Health drops by one point at ticks 20, 70 and 120 after the start, from 10 to 7, and not
        // again by tick 170.
        Assert.Equal(10f, HealthAfter(19));
        Assert.Equal(9f, HealthAfter(20));
        Assert.Equal(9f, HealthAfter(69));
        Assert.Equal(8f, HealthAfter(70));
        Assert.Equal(7f, HealthAfter(120));
        Assert.Equal(7f, HealthAfter(170)); // a tick of a bleed left on would land here
        Assert.Empty(StandIn.Errors);
    }
}
