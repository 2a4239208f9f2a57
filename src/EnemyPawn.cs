/*
 * Spawns enemy pawns from a named prefab and records and replays their per-tick state for time
 * manipulation. On the server, SyncUpdate moves the pawn, ticks health, captures animation data,
 * stores a snapshot for the tick and then updates the weapon. StoreState writes the same
 * animation, aim and physics snapshot into both this pawn and its desync copy and widens their
 * tick ranges. ApplyState reads those snapshots back, holding the pawn at its death tick.
 * Animation data is a SyncVar whose hook re-applies animator parameters on clients.
 */
using Desynched.AI;
using Desynched.Controller;
using Desynched.Health;
using Desynched.Units;
using Desynched.Weapons;
using Mirror;
using System;
using System.Collections.Generic;
using Desynched.Network;
using UnityEngine;
using Desynched.Time;
using UnityEngine.AI;

public class EnemyPawn : Pawn, ITimeObject
{

    /// <summary>
    /// Per-tick snapshots of animation and aim, keyed by tick; filled by StoreState and read by
    /// ApplyState and HasTickAndTimeState.
    /// </summary>
    protected Dictionary<int, TimeState> _timeStates = new Dictionary<int, TimeState>();
    StateController stateController;

    public Action<Collider2D> OnTriggerEnter;
    public Action<Collider2D> OnTriggerExit;

    public Action<State> AIOnDeathEvent;

    #region MirrorCallbacksSyncVars


    [SyncVar(hook = nameof(Hook_AnimData))]
    protected AnimationData AnimationData;

    #endregion MirrorCallbacksSyncVars

    /// <summary>
    /// Loads the prefab from Resources under NetworkPrefabs/Enemies by name and throws if it is
    /// missing. The instance is marked active and in Synch mode, but it is not spawned on the
    /// network here. The NavMeshAgent is handed back through the out parameter, with rotation and
    /// up-axis updates turned off; CreateCopy passes false to leave it disabled.
    /// </summary>
    public static EnemyPawn Create(PawnController controller, Vector2 pos, out NavMeshAgent nAgent, string prefabName, bool navMeshAgentEnabled = true)
    {
        GameObject enemy_prefab = Resources.Load<GameObject>("NetworkPrefabs/Enemies/" + prefabName);

        if (!enemy_prefab)
            throw new Exception("Prefab not found!");

        GameObject result = Instantiate(enemy_prefab, pos, Quaternion.identity);
        EnemyPawn script = result.GetComponent<EnemyPawn>();

        script.NetworkPawnController = controller;
        script.Network_TimeMode = TimeMode.Synch;
        script.NetworkIsActive = true;
        script.Prefab = enemy_prefab;
        script.name = prefabName;

        nAgent = script.GetComponent<NavMeshAgent>();
        nAgent.updateRotation = false;
        nAgent.updateUpAxis = false;
        nAgent.enabled = navMeshAgentEnabled;

        return script;
    }

    #region Mirror Callbacks

    /// <summary>
    /// Clients only: on the server, TrySetAnimationData has already applied the value when it set
    /// it.
    /// </summary>
    void Hook_AnimData(AnimationData oldData, AnimationData newData)
    {
        if (isServer)
            return;
        ApplyAnimations();
    }

    #endregion Mirror Callbacks

    protected override void Awake()
    {
        base.Awake();
        _animator = GetComponentInChildren<Animator>();
        EntityHealth = GetComponent<EntityHealth>();
    }

    /// <summary>
    /// Re-applies animator state only when the changed mode is this pawn's own mode, so the
    /// animator speed picks up the new CurrentTimeScale.
    /// </summary>
    protected override void OnTimeScaleChanged(TimeMode timeMode)
    {
        if (_TimeMode == timeMode)
        {
            ApplyAnimations();
        }
    }

    /// <summary>
    /// Animation data is captured after movement and health, so the snapshot stored for this tick
    /// reflects both. Always returns true.
    /// </summary>
    [Server]
    public bool SyncUpdate(int tick, float deltaTime)
    {
        CalculateMovement(deltaTime);
        EntityHealth.Tick();
        UpdateAnimationData();
        StoreState(tick);
        if (EquippedWeapon)
        {
            EquippedWeapon.WeaponUpdate(deltaTime);
        }
        return true;
    }
    /// <summary>
    /// True only when the tick is not past the last active tick and a snapshot exists for it.
    /// </summary>
    public bool HasTickAndTimeState(int tick)
    {
        return tick <= TimeObjectTickData.lastActiveTick && _timeStates.TryGetValue(tick, out TimeState timeState);
    }

    protected override void UpdateAnimationData()
    {
        TrySetAnimationData(new AnimationData {
            IsWalking = IsWalking, 
            IsDead = !IsAlive, 
            StateTime = _animator.GetCurrentAnimatorStateInfo(0).length
        });
    }

    protected void TrySetAnimationData(AnimationData animData)
    {
        AnimationData = animData;
        ApplyAnimations();
    }

    protected virtual void ApplyAnimations()
    {
        _animator.SetBool(hash_IsWalking, AnimationData.IsWalking);
        _animator.SetBool(hash_IsDead, AnimationData.IsDead);
        _animator.speed = CurrentTimeScale;
    }

    /// <summary>
    /// Needs _desyncCopy to exist, because its dictionaries and tick ranges are written alongside
    /// this pawn's.
    /// </summary>
    [Server]
    public override void StoreState(int tick)
    {
        EnemyPawn enemyPawn = (EnemyPawn)_desyncCopy;
        TimeState timeState = new TimeState
        {
            animationData = AnimationData,
            aimDirection = AimDirection,
            aimPoint = AimPoint
        };
        enemyPawn._timeStates[tick] = timeState;
        _timeStates[tick] = timeState;
        PhysicsTimeState physicsTimeState = new PhysicsTimeState {
            position = transform.position,
            velocity = PhysicsData.Velocity
        };
        enemyPawn.tpoRefData.pTimeStatesDict[tick] = physicsTimeState;
        enemyPawn.tpoRefData.UpdateTickRange(tick);
        enemyPawn.TimeObjectTickData.UpdateActiveTickRange(tick);
        tpoRefData.pTimeStatesDict[tick] = physicsTimeState;
        tpoRefData.UpdateTickRange(tick);
        TimeObjectTickData.UpdateActiveTickRange(tick);
    }

    protected override void ApplyState(int tick)
    {
        // Ticks past death are clamped to the death tick, so a dead pawn stays on its death
        // snapshot: with tickDiedAt 120, tick 150 becomes 120. If no snapshot exists for the tick,
        // timeState stays default.
        tick = Math.Min(tick, TimeObjectTickData.tickDiedAt);
        _timeStates.TryGetValue(tick, out TimeState timeState);
        // The dead state is applied only while the pawn is still alive, with zero velocity. Later
        // calls at or past the death tick return without any change.
        if (tick == TimeObjectTickData.tickDiedAt)
        {
            if (IsAlive)
            {
                NetworkIsAlive = false;
                SetPhysicsData(new PhysicsData(Vector2.zero, false));
                TrySetAnimationData(timeState.animationData);
                AimInput(timeState.aimDirection, timeState.aimPoint, true);
                UpdatePosition(tpoRefData.pTimeStatesDict[tick].position, 0.5f);
            }
            return;
        }
        // Before death, the pawn is revived and its velocity and position are restored from the
        // physics snapshot for the tick.
        NetworkIsAlive = true;
        SetPhysicsData(new PhysicsData(tpoRefData.pTimeStatesDict[tick].velocity, true));
        TrySetAnimationData(timeState.animationData);
        AimInput(timeState.aimDirection, timeState.aimPoint, true);
        UpdatePosition(tpoRefData.pTimeStatesDict[tick].position, 0.5f);
    }

    /// <summary>
    /// The copy is spawned without a nav agent, on the NoCollision layer, and in Desynch mode,
    /// and gets a numbered name. Only desync copies are supported.
    /// </summary>
    protected override void CreateCopy(TimeObjectType timeObjectType)
    {
        if (timeObjectType == TimeObjectType.Sync)
        {
            throw new Exception("SyncObjects not yet implemented for EnemyPawn");
        }
        // The copy is built through Create with its nav agent disabled. CopyId is pre-incremented,
        // so the first copy is numbered one above the current value. The copy points back to this
        // pawn through _presentObject and clones this pawn's health. It is spawned on the network
        // before its weapon copy is made.
        _desyncCopy = Create(NetworkPawnController, transform.position, out _, Prefab.name, navMeshAgentEnabled: false);
        EnemyPawn component = (EnemyPawn)_desyncCopy;
        component.name = name + "DESYNC_COPY_" + ++CopyId;
        component.Network_timeObjectType = timeObjectType;
        component._presentObject = this;
        component.gameObject.layer = LayerMask.NameToLayer("NoCollision");
        component.tag = tag;
        component.Network_TimeMode = TimeMode.Desynch;
        component.GetComponent<TimePhysicsObject2D>().Register(component.tpoRefData);
        component.NetworkIsActive = true;
        component.GetComponent<EnemyHealth>().InitializeAsClone(base.EntityHealth, timeObjectType, this);
        NetworkServer.Spawn(component.gameObject);
        CreateCopyWeapon(timeObjectType);
    }

    /// <summary>
    /// When the sprite is shown, animator parameters are re-applied. A visible copy whose animator
    /// reports dead jumps to normalized time 1 of the first clip whose name contains "death" in any
    /// case. That shows the death clip's end instead of replaying it.
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        _spriteRenderer.gameObject.SetActive(visible);
        if (visible)
        {
            ApplyAnimations();
        }
        if (IsCopy && visible && _animator.GetBool(hash_IsDead))
        {
            AnimationClip[] animationClips = _animator.runtimeAnimatorController.animationClips;
            foreach (AnimationClip animationClip in animationClips)
            {
                if (animationClip.name.ToLower().Contains("death"))
                {
                    _animator.Play(animationClip.name, 0, 1f);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A struct, so each dictionary entry holds its own value.
    /// </summary>
    protected struct TimeState
    {
        public AnimationData animationData;
        public Vector2 aimDirection;
        public Vector2 aimPoint;
    }
}
