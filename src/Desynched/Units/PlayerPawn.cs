/*
 * A networked player pawn that can be rewound in time. On the server, the present pawn simulates
 * each tick: movement, weapon and health. It records an aim-and-animation state plus a physics
 * state per tick, writing them into itself and into its current sync and desync copies. Copies
 * replay those records through ApplyState, and TimeJumpBack restores an earlier tick and spawns
 * fresh copies. Animation flags travel through the AnimationData SyncVar: an owning client
 * computes them locally and sends them to the server by command. When the present pawn is
 * destroyed on the server, it destroys the copies still held in its lists.
 */
using UnityEngine;
using Mirror;
using Desynched.Network;
using Desynched.Time;
using Desynched.Health;
using Desynched.DialogueSystem;
using System;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace Desynched.Units
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class PlayerPawn : Pawn, ITimeObject
    {
        //---PlayerPawn Clonable Refs---//

        private List<ITimeObject> _desyncCopies = new();
        /// <summary>
        /// Together with the desync list above, this tracks every copy spawned by this pawn that
        /// has not yet been destroyed. CreateCopy adds to the lists, each copy's OnDestroyed
        /// removes it, and OnDestroy walks both lists.
        /// </summary>
        private List<ITimeObject> _syncCopies = new();

        //---PlayerPawn Clonable Non-Network---//

        private Dictionary<int, TimeState> _timeStates = new();

        //---PlayerPawn Clonable Cache---///

        private PlayerPawn[] _pawnCache = new PlayerPawn[3];

        //---PlayerPawn--//

        private Canvas _canvas;
        private float _lastTimeScale;

        /// <summary>
        /// Selects which player's position GameStateManager.UpdatePlayerPosition receives.
        /// </summary>
        [SyncVar]
        public bool IsPlayer1;

        public Dialogue playerDialogue;
        public DialogueData playerDialogueData;

        [SyncVar(hook = nameof(Hook_AnimData))]
        private AnimationData AnimationData;
        /// <summary>
        /// Assigning through this property rather than the field marks bit 11 of the sync mask
        /// dirty so Mirror sends the value, and it passes Hook_AnimData as the change hook.
        /// </summary>
        public AnimationData NetworkAnimationData { get => AnimationData; set => GeneratedSyncVarSetter(value, ref AnimationData, 1UL << 11, Hook_AnimData); }

        public GameObject StartWeaponPrefab;

        private void Hook_AnimData(AnimationData oldData, AnimationData newData)
        {
            // The owner already applied these flags when it set them in TrySetAnimationData, so it
            // only reacts here when the death flag changes.
            if (hasAuthority && oldData.IsDead == newData.IsDead) return;

            ApplyAnimations();
        }

        protected override void Awake()
        {
            base.Awake();

            _canvas = GetComponentInChildren<Canvas>();
            _animator = GetComponentInChildren<Animator>();
            EntityHealth = GetComponent<EntityHealth>();

        }

        public override void OnStartServer()
        {
            if (IsPresentObject) CopyId++; //Increase for Copy of Copy

            base.OnStartServer();

            if (_presentObject is PlayerPawn playerPawn) //Set Copy NetId on Present Pawn for Authority Access
            {
                if (GetIsSyncCopy()) playerPawn.Network_syncCopyNetId = netId;
                else if (GetIsDesyncCopy()) playerPawn.Network_desyncCopyNetId = netId;
            }

            //Create Copies on Server after spawn

            if (IsPresentObject) CreateCopy(TimeObjectType.Sync); //The desync doesn't fully exist yet
        }

        public override void OnStartClient()
        {
            // Copies of either kind get the desync player material on every client.
            if (IsCopy) _spriteRenderer.material = Resources.Load<Material>("Materials/DesyncMat_Player");

            if (IsPresentObject) playerDialogue = Dialogue.CreateForPlayer(transform, playerDialogueData, this);

            base.OnStartClient();

            // The cast requires the present pawn's EntityHealth to be a PlayerHealth; only the
            // locally controlled player registers its UI.
            if (IsPresentObject && IsControlledByLocalPlayer)
                ((PlayerHealth)EntityHealth).RegisterPlayerUI();
        }

        protected override void FixedUpdate()
        {
            // Only a non-server owner simulates here. Inside FixedUpdate Unity's deltaTime is the
            // fixed step, so a 0.02 step at time scale 0.5 advances 0.01. The server simulates
            // from SyncUpdate and DesyncUpdate instead.
            if (!isServer && hasAuthority) AuthorityOnUpdate(UnityEngine.Time.deltaTime * CurrentTimeScale);

            base.FixedUpdate();

            if (IsPresentObject && isServer)
                GameStateManager.UpdatePlayerPosition(IsPlayer1, transform.position);
        }

        private void AuthorityOnUpdate(float deltaTime)
        {
            CalculateMovement(deltaTime);

            UpdateAnimationData();
            // A host already writes the SyncVar directly, so only a pure client sends its flags by
            // command.
            if (!isServer) CmdUpdateServerAnimData(AnimationData);

            if (EquippedWeapon) EquippedWeapon.WeaponUpdate(deltaTime);
        }

        private void TrySetAnimationData(AnimationData animData)
        {
            // Unchanged data returns early, so no sync bit is marked dirty and the animator is not
            // rewritten.
            if (AnimationData.Equals(animData)) return;

            NetworkAnimationData = animData;

            ApplyAnimations();
        }

        private void ApplyAnimations()
        {
            _animator.SetBool(hash_IsWalking, AnimationData.IsWalking);
            _animator.SetBool(hash_IsDead, AnimationData.IsDead);

            _animator.speed = CurrentTimeScale;
        }

        protected override void OnTimeScaleChanged(TimeMode timeMode)
        {
            // Only a change to this pawn's own time mode affects its animator speed.
            if (_TimeMode == timeMode) ApplyAnimations();
        }

        [Server]
        public bool SyncUpdate(int tick, float deltaTime)
        {
            if (IsPresentObject)
            {
                if (hasAuthority) AuthorityOnUpdate(deltaTime);
                // A client's weapon runs on the server too, whose copy checks the client's shots.
                else if (EquippedWeapon) EquippedWeapon.WeaponUpdate(deltaTime);

                EntityHealth.Tick();

                // In desync mode, DesyncUpdate does the recording, so this only stores ticks while
                // in Synch mode.
                if (_TimeMode == TimeMode.Synch) StoreState(tick);
                return true;
            }
            else if (GetIsSyncCopy())
            {
                // A sync copy does not simulate; it replays what the present pawn stored for this
                // tick.
                ApplyState(tick);
                return true;
            }

            // Desync copies are driven only through DesyncUpdate.
            throw new Exception("SyncUpdate called on DesyncCopy");
        }

        [Server]
        public override void DesyncUpdate(int tick)
        {
            if (GetIsDesyncCopy())
            {
                base.DesyncUpdate(tick);

                return;
            }

            // A present pawn in desync mode still simulates and records, so its copies can replay
            // it later; one tick is one tickInterval of its timeline, the scale set the tick count.
            if (hasAuthority) AuthorityOnUpdate(TimeManager.tickInterval);
            else if (EquippedWeapon) EquippedWeapon.WeaponUpdate(TimeManager.tickInterval);

            EntityHealth.Tick();
            StoreState(tick);
        }

        protected override void UpdateAnimationData()
        {
            TrySetAnimationData(new AnimationData
            {
                IsWalking = IsWalking,
                IsDead = !IsAlive
            });
        }

        [Command]
        private void CmdUpdateServerAnimData(AnimationData animationData)
        {
            TrySetAnimationData(animationData);
        }

        [Server]
        public override void StoreState(int tick)
        {
            // The three-slot array is reused on every call, so storing a tick allocates no
            // collection. The slots are the current desync copy, the current sync copy, and this
            // pawn.
            _pawnCache[0] = (PlayerPawn)_desyncCopy;
            _pawnCache[1] = (PlayerPawn)_syncCopy;
            _pawnCache[2] = this;

            TimeState timeState = new()
            {
                animationData = AnimationData,

                aimDirection = AimDirection,
                aimPoint = AimPoint
            };

            PhysicsTimeState physicsTimeState = new()
            {
                position = transform.position,
                velocity = PhysicsData.Velocity
            };

            // Every holder gets the same record for the tick and extends its recorded and active
            // tick ranges, so any of them can later replay it.
            foreach (PlayerPawn cpy in _pawnCache)
            {
                cpy._timeStates[tick] = timeState;
                cpy.tpoRefData.pTimeStatesDict[tick] = physicsTimeState;

                cpy.tpoRefData.UpdateTickRange(tick);

                cpy.TimeObjectTickData.UpdateActiveTickRange(tick);
            }
        }

        /// <summary>
        /// True only when the tick is not beyond the last active tick and a state was stored for
        /// it.
        /// </summary>
        public bool HasTickAndTimeState(int tick) => tick <= TimeObjectTickData.lastActiveTick && _timeStates.TryGetValue(tick, out var _);

        [Server]
        public void TimeJumpBack(int toTick)
        {
            // The pawn is restored first so the new copies, instantiated at the current transform,
            // start from the restored tick. CopyId is bumped so their names differ from earlier
            // copies, and the older copies stay in the lists until destroyed.
            ApplyState(toTick);
            CopyId++;
            CreateCopy(TimeObjectType.Desync);
            CreateCopy(TimeObjectType.Sync);

            TeleportToPosition(transform.position);
        }

        protected override void ApplyState(int tick)
        {
            // Requests past death clamp to the death tick; for example, died at 120 and asked for
            // 150 gives 120.
            tick = Math.Min(tick, TimeObjectTickData.tickDiedAt);

            if (!_timeStates.TryGetValue(tick, out var timeState)) throw new Exception($"tick {tick} not present, last active: {TimeObjectTickData.lastActiveTick} first: {TimeObjectTickData.firstActiveTick}");

            bool diedAtTick = tick == TimeObjectTickData.tickDiedAt;

            // At the death tick, a living pawn is marked dead and stopped; one already dead
            // returns without changes. Any earlier tick revives it.
            if (diedAtTick)
            {
                if (IsAlive) NetworkIsAlive = false;
                else return;
            }
            else NetworkIsAlive = true;

            // At the death tick, velocity is zero with the flag false; otherwise the recorded
            // velocity is restored with the flag true.
            SetPhysicsData(diedAtTick ? new PhysicsData(Vector2.zero, false) : new PhysicsData(tpoRefData.pTimeStatesDict[tick].velocity, true));

            TrySetAnimationData(timeState.animationData);

            AimInput(timeState.aimDirection, timeState.aimPoint, true);

            UpdatePosition(tpoRefData.pTimeStatesDict[tick].position, 0.5f);
        }

        //---Server & Clonable---//

        protected override void CreateCopy(TimeObjectType timeObjectType)
        {
            Transform pawnTransform = transform;

            PlayerPawn copy = Instantiate(Prefab, pawnTransform.position, pawnTransform.rotation).GetComponent<PlayerPawn>();

            if (timeObjectType == TimeObjectType.Desync)
            {
                _desyncCopy = copy;
                _desyncCopies.Add(copy);
                copy.OnDestroyed += () => { _desyncCopies.Remove(copy); };
                // Only desync copies register their physics record data with their
                // TimePhysicsObject2D.
                copy.GetComponent<TimePhysicsObject2D>().Register(copy.tpoRefData);
            }
            else if (timeObjectType == TimeObjectType.Sync)
            {
                _syncCopy = copy;
                _syncCopies.Add(copy);
                copy.OnDestroyed += () => { _syncCopies.Remove(copy); };
            }

            // For example, a pawn named "Player" with CopyId 2 gives "PlayerSYNC_COPY_2".
            copy.name = name + (timeObjectType == TimeObjectType.Desync ? "DESYNC_" : "SYNC_") + "COPY_" + CopyId.ToString();

            copy.Network_timeObjectType = timeObjectType;
            copy._presentObject = this;
            copy.Network_presentObjectNetId = netId;
            // Copies go on the layer named NoCollision and share the present pawn's tag, so
            // UnitsHelper reactions treat them like the player.
            copy.gameObject.layer = LayerMask.NameToLayer("NoCollision");
            copy.tag = tag;
            // Desync copies run in Desynch mode and sync copies in Synch mode, matching which
            // update method drives them.
            copy.Network_TimeMode = timeObjectType == TimeObjectType.Desync ? TimeMode.Desynch : TimeMode.Synch;
            copy.NetworkIsActive = true;
            copy.NetworkPawnController = NetworkPawnController;
            copy.CopyId = CopyId;


            // Copies sync position every 0.02 seconds and on moves of 0.05 or more.
            copy._networkTransform.syncInterval = 0.02f;
            copy._networkTransform.localPositionSensitivity = 0.05f;

            copy.GetComponent<EntityHealth>().InitializeAsClone(EntityHealth, timeObjectType, this);

            // Every field is set before spawning so the spawn message carries them; the weapon
            // copy is created only after the pawn exists on the network.
            NetworkServer.Spawn(copy.gameObject);

            CreateCopyWeapon(timeObjectType);
        }

        protected override void SetVisible(bool visible)
        {
            _spriteRenderer.gameObject.SetActive(visible);
            // Parameters are reapplied on showing, because the animator under a reactivated object
            // does not keep the values set before it was hidden.
            if (visible) ApplyAnimations();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Only an active server owns the copies, so clients and shutdown skip cleanup.
            if (!isServer || !NetworkServer.active) return;

            try
            {
                if (IsPresentObject && _desyncCopies.Count > 0)
                {
                    foreach (ITimeObject copy in _desyncCopies)
                    {
                        // The null check uses Unity's overloaded comparison, which also catches
                        // objects already destroyed.
                        if (copy is MonoBehaviour monoBehaviour && monoBehaviour.gameObject != null)
                            NetworkServer.Destroy(monoBehaviour.gameObject);
                    }
                }

                if (IsPresentObject && _syncCopies.Count > 0)
                {
                    foreach (ITimeObject copy in _syncCopies)
                    {
                        if (copy is MonoBehaviour monoBehaviour && monoBehaviour.gameObject != null)
                            NetworkServer.Destroy(monoBehaviour.gameObject);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged as warnings rather than escaping OnDestroy.
                Debug.LogWarning(e);
            }
        }

        /// <summary>
        /// Holds the per-tick animation and aim values; position and velocity are stored separately
        /// in the physics record.
        /// </summary>
        struct TimeState
        {
            public AnimationData animationData;

            public Vector2 aimDirection;
            public Vector2 aimPoint;
        }
    }

}
