using Desynched.Ai;
using Desynched.AI;
using Desynched.Health;
using Desynched.Time;
using Desynched.Units.Enemies;
using Mirror;
using Project.Scripts.AI.Decisions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using static Build;

/// <summary>
/// The enemies: pawn prefabs (NetworkPrefabs/Enemies/*), their StateController prefabs
/// (NetworkPrefabs/AI/AI_Grunt, AI_Inmate, AI_Drone, AI_Turret) and the state machine assets
/// they tick; in the level a grunt west of the start room and an auto turret in the east.
/// </summary>
public static partial class Game
{
    static partial void EnemyResources()
    {
        var animator = Set(new RuntimeAnimatorController { name = "EnemyAnimator" },
            "m_AnimationClips", new[] { new AnimationClip { name = "idle" }, new AnimationClip { name = "walk" }, new AnimationClip { name = "death" } });
        StandIn.AddResource("NetworkPrefabs/Enemies/Enemy_Grunt", EnemyPrefab<EnemyPawn>("Enemy_Grunt", 3, 5, animator));
        StandIn.AddResource("NetworkPrefabs/Enemies/Enemy_Inmate", EnemyPrefab<Enemy_Inmate>("Enemy_Inmate", 3, 8, animator));
        StandIn.AddResource("NetworkPrefabs/Enemies/Enemy_Drone", EnemyPrefab<EnemyPawn>("Enemy_Drone", 4, 3, animator));
        StandIn.AddResource("NetworkPrefabs/Enemies/AutoTurret", EnemyPrefab<AutoTurret>("AutoTurret", 0, 6, animator));

        // One shared instance per action and decision, as the assets in the project.
        var getPatrolPoints = Asset<GetRandomPatrolPointsAction>("GetRandomPatrolPoints");
        var patrol = Asset<PatrolAction>("Patrol");
        var chase = Asset<ChaseAction>("Chase");
        var attack = Asset<AttackAction>("Attack");
        var stop = Asset<StopMovingAction>("StopMoving");
        var death = Asset<DefaultDeathAction>("DefaultDeath");
        var windUp = Asset<Melee_ChargeAction>("Melee_ChargeAction");
        var chargeRun = Asset<Melee_ChargeRun>("Melee_ChargeRun");
        var circle = Asset<Drone_MoveAroundPlayer>("Drone_MoveAroundPlayer");
        var shootInDirection = Asset<ShootInDirectionAction>("ShootInDirection");
        var aggro = Asset<AggroRangeDecision>("AggroRange");
        var attackRange = Asset<AttackRangeDecision>("AttackRange");
        var lineOfSight = Asset<LineOfSightDecision>("LineOfSight");
        var gettingHit = Asset<GettingHitDecision>("GettingHit");
        var onDeath = Asset<OnDeathDecision>("OnDeath");
        var patrolPointsFull = Asset<PatrolPointListFullDecision>("PatrolPointListFull");
        var chargeFinished = Asset<Melee_ChargeFinishedDecision>("Melee_ChargeFinished");
        var chargeCooldown = Asset<Melee_ChargeCDDecision>("Melee_ChargeCD");
        var emptyMag = Asset<EmptyMagDecision>("EmptyMag");
        var collisionCheck = Asset<IsCharging>("Melee_CollisionCheck");

        // "Stay": every controller's remainState, never entered.
        var remain = State("S_Remain");

        // The ranged grunt: patrol, chase, shoot, reload.
        var gInit = State("G_Init");
        var gPatrol = State("G_Patrol");
        var gChase = State("G_Chase");
        var gAttack = State("G_Attack");
        var gReload = State("G_Reload");
        var gDead = State("G_Dead");
        Fill(gInit, new Action[] { getPatrolPoints }, To(patrolPointsFull, gPatrol, remain));
        Fill(gPatrol, new Action[] { patrol }, To(aggro, gChase, remain), To(gettingHit, gChase, remain), To(onDeath, gDead, remain));
        // In range and in sight: AttackRange then LineOfSight (the last switch of a tick wins).
        Fill(gChase, new Action[] { chase }, To(attackRange, gAttack, remain), To(lineOfSight, remain, gChase));
        Fill(gAttack, new Action[] { stop, attack }, To(lineOfSight, remain, gChase), To(emptyMag, gReload, remain));
        Fill(gReload, new Action[] { stop }, To(emptyMag, remain, gChase));
        Fill(gDead, new Action[] { death });

        // The Enemy_Inmate charger: wind-up, charge, hit with knockback, recover.
        var iIdle = State("I_Idle");
        var iChase = State("I_Chase");
        var iWindUp = State("I_WindUp");
        var iCharge = State("I_Charge");
        var iRecover = State("I_Recover");
        Fill(iIdle, new Action[] { stop }, To(aggro, iChase, remain));
        Fill(iChase, new Action[] { chase }, To(attackRange, iWindUp, remain));
        Fill(iWindUp, new Action[] { windUp, stop }, To(chargeFinished, iCharge, remain));
        Fill(iCharge, new Action[] { chargeRun }, To(collisionCheck, iRecover, remain), To(chargeCooldown, iRecover, remain));
        Fill(iRecover, new Action[] { stop }, To(chargeCooldown, iChase, remain));

        // The drone circles the player and shoots.
        var dIdle = State("D_Idle");
        var dCircle = State("D_Circle");
        Fill(dIdle, new Action[] { stop }, To(aggro, dCircle, remain));
        Fill(dCircle, new Action[] { circle, attack }, To(aggro, remain, dIdle));

        // The auto turret shoots in its direction while switched on.
        var tOff = State("T_Off");
        var tOn = State("T_On");
        Fill(tOn, new Action[] { shootInDirection });

        var grunt = Asset<EnemyStats>("Stats_Grunt", "aggroRange", 15f, "attackRange", 8f);
        var inmate = Asset<EnemyStats>("Stats_Inmate", "aggroRange", 15f, "attackRange", 5f, "chargeDelay", 30, "chargeSpeed", 12f,
            "meleeDamage", 2f, "knockBackDistance", 3f, "knockBackDuration", 0.3f, "knockBackDisableMovement", true);
        var drone = Asset<EnemyStats>("Stats_Drone", "aggroRange", 15f, "attackRange", 6f);
        var turret = Asset<EnemyStats>("Stats_Turret");

        Controller("AI_Grunt", gInit, "Enemy_Grunt", grunt, "Revolver", remain);
        Controller("AI_Inmate", iIdle, "Enemy_Inmate", inmate, null, remain);
        Controller("AI_Drone", dIdle, "Enemy_Drone", drone, "DroneGun", remain);
        Controller("AI_Turret", tOff, "AutoTurret", turret, "MachineGun", remain, ShootDirectionEnum.DOWN)
            .Add<EnableAutoTurrets>("ShootState", tOn, "IdleState", tOff);
    }

    /// <summary>An enemy pawn: body, weapon pivot, nav agent, health and time physics.</summary>
    static GameObject EnemyPrefab<T>(string name, float moveSpeed, float maxHealth, RuntimeAnimatorController animator) where T : EnemyPawn
    {
        var go = Prefab(name, "Synched", "Enemy");
        go.Add<NetworkIdentity>();
        go.Add<NetworkTransform>();
        // A turret stands fixed: recoil doesn't move it.
        go.Add<Rigidbody2D>("m_BodyType", typeof(T) == typeof(AutoTurret) ? RigidbodyType2D.Static : RigidbodyType2D.Dynamic);
        go.Add<CircleCollider2D>().radius = 0.35f;
        go.Add<NavMeshAgent>();
        var sprite = Go("Sprite", go.transform);
        sprite.Add<SpriteRenderer>().sprite = Sprite(name);
        sprite.Add<Animator>().runtimeAnimatorController = animator;
        // The muzzle (0.5 along the aim from the pivot) stays outside the body whichever way it aims:
        // a shot that starts on its own shooter ends there.
        var pivot = Go("WeaponPivot", go.transform, 0.4f, 0);
        if (typeof(T) == typeof(Enemy_Inmate)) go.Add<CollisionListener>();
        go.Add<T>("MoveSpeed", moveSpeed, "WeaponPivot", pivot.transform);
        go.Add<EnemyHealth>("UnitMaxHealth", maxHealth);
        go.Add<TimePhysicsObject2D>("TimePhysicsObject2DType", TimePhysicsObject2DType.Dynamic, "Radius", 0.35f);
        return go;
    }

    static GameObject Controller(string name, State start, string pawn, EnemyStats stats, string weapon, State remain, ShootDirectionEnum direction = ShootDirectionEnum.UP)
    {
        var go = Prefab(name);
        go.Add<NetworkIdentity>();
        go.Add<StateController>(
            "currentState", start, "remainState", remain, "enemyStats", stats, "numberOfPatrolPoints", 3,
            "enemyPawnPrefab", UnityEngine.Resources.Load<GameObject>("NetworkPrefabs/Enemies/" + pawn),
            "weaponPrefab", weapon == null ? null : UnityEngine.Resources.Load<GameObject>("NetworkPrefabs/Weapons/" + weapon),
            "customShootDirection", direction);
        StandIn.AddResource("NetworkPrefabs/AI/" + name, go);
        return go;
    }

    static State State(string name) => Asset<State>(name);

    static void Fill(State state, Action[] actions, params Transition[] transitions)
    {
        state.actions = actions;
        state.transitions = transitions;
    }

    static Transition To(Decision decision, State whenTrue, State whenFalse) =>
        new Transition { decision = decision, trueState = whenTrue, falseState = whenFalse };

    /// <summary>
    /// A grunt west of the start room (out of its aggro range from the spawn) and, in the east, an
    /// auto turret shooting down that the lever beside it switches on and off.
    /// </summary>
    static partial void EnemyArea(LevelManager levelManager)
    {
        Go("EnemyLog").Add<EnemyLog>();
        PlacedEnemy("Grunt", "AI_Grunt", -30, -4);
        var turret = PlacedEnemy("Turret", "AI_Turret", 60, 8).GetComponent<EnableAutoTurrets>();
        SceneLever("Lever_Turret", 56, 4, _ => turret.ActivateTurret(), _ => turret.DeactivateTurret());
    }

    /// <summary>A StateController placed in the scene: a copy of its prefab; it spawns its pawn in OnStartServer.</summary>
    static GameObject PlacedEnemy(string name, string prefab, float x, float y)
    {
        var go = Object.Instantiate(UnityEngine.Resources.Load<GameObject>("NetworkPrefabs/AI/" + prefab));
        go.name = name;
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }
}

/// <summary>
/// What a player would see of the fight, as nothing is drawn: prints each enemy's state when it
/// changes ("[enemy frame 300] Grunt: G_Chase at (-20.1, 0.0)") and Player 1's health bar
/// (PlayerUI's PlayerHealthSlider) when it moves ("[health frame 320] Player 1: 0.9").
/// </summary>
public class EnemyLog : MonoBehaviour
{
    readonly Dictionary<StateController, State> _states = new();
    float _health = 1;

    void LateUpdate()
    {
        foreach (var controller in FindObjectsOfType<StateController>())
        {
            if (_states.TryGetValue(controller, out var before) && before == controller.currentState || !controller.Pawn) continue;
            _states[controller] = controller.currentState;
            var at = controller.Pawn.transform.position;
            Debug.Log($"[enemy frame {Time.frameCount}] {controller.name}: {controller.currentState.name} at ({at.x:0.0}, {at.y:0.0})");
        }
        var bar = GameObject.Find("PlayerHealthSlider");
        if (bar == null || bar.GetComponent<Slider>().value == _health) return;
        _health = bar.GetComponent<Slider>().value;
        Debug.Log($"[health frame {Time.frameCount}] Player 1: {_health:0.0#}");
    }
}
