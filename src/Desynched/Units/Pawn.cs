/*
 * Base class for networked, time-aware characters. It turns movement, aim and action input into
 * rigidbody velocity, facing and weapon calls, and runs knockback forces, hit and invulnerability
 * flashes, and death or revival at a given tick. Equipping always goes through the server: clients
 * send a command, the server parents the weapon and sets the synced weapon object, and other
 * clients re-equip it locally from the sync hook. Subclasses supply ApplyState and
 * UpdateAnimationData, which DesyncUpdate, SetSyncObjectStateToTick and Death call to replay and
 * record per-tick state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Mirror;
using Desynched.Health;
using Desynched.Time;
using Desynched.Weapons;
using Desynched.Interact;
using Desynched.Audio;
using Desynched.Network;

namespace Desynched.Units
{
    [SelectionBase]
    public abstract class Pawn : TimeObjectTemplate
    {
        /// <summary>
        /// Animator parameter hashes are computed once, so subclasses can set parameters without a
        /// string lookup each frame.
        /// </summary>
        protected static readonly int hash_IsWalking = Animator.StringToHash("IsWalking");
        protected static readonly int hash_IsDead = Animator.StringToHash("IsDead");

        private InteractScript _interactScript = null;

        protected Animator _animator = null;

        [HideInInspector] public EntityHealth EntityHealth = null;
        [HideInInspector] public GameObject Prefab;

        [Header("Pawn")]
        [SerializeField] public float MoveSpeed;

        [SyncVar]
        [HideInInspector]
        public Controller.PawnController PawnController;
        /// <summary>
        /// Assigning through this property goes through the generated SyncVar setter with dirty bit
        /// 1 &lt;&lt; 7, so the change is replicated; writing PawnController directly does not mark
        /// it dirty.
        /// </summary>
        public Controller.PawnController NetworkPawnController { get => PawnController; set => GeneratedSyncVarSetter(value, ref PawnController, 1UL << 7, null); }

        [HideInInspector]
        public bool IsFlipped = false;

        public bool IsControlledByLocalPlayer => NetworkPawnController != null && NetworkPawnController.isLocalPlayer;

        /// <summary>
        /// Set by MovementInput; read by CalculateMovement and IsWalking.
        /// </summary>
        protected bool HasMovementInput = false;
        /// <summary>
        /// Cleared and rebuilt on every CalculateMovement from the LockMovement flags of the active
        /// forces.
        /// </summary>
        protected bool MovementIsLockedByKnockback = false;

        [SerializeField] public Vector2 AimDirection;
        [SerializeField] public Vector2 AimPoint;

        [HideInInspector] public Weapon_Base EquippedWeapon = null;

        [SyncVar(hook = nameof(Hook_OnEquippedWeaponGOChanged))]
        [HideInInspector]
        public GameObject EquippedWeaponGO;
        /// <summary>
        /// Uses dirty bit 1 &lt;&lt; 8 and runs Hook_OnEquippedWeaponGOChanged, so a server-side
        /// equip reaches remote clients.
        /// </summary>
        public GameObject NetworkEquippedWeaponGO { get => EquippedWeaponGO; set => GeneratedSyncVarSetter(value, ref EquippedWeaponGO, 1UL << 8, Hook_OnEquippedWeaponGOChanged); }

        public Transform WeaponPivot;

        /// <summary>
        /// Earliest Time.time at which AimInput may send aim to the network again.
        /// </summary>
        private float _nextInputBroadCastTime;

        //-------------------------------
        // Utility
        //-------------------------------
        
        private void Hook_IsAlive(bool oldState, bool newState)
        {
            // The server applied this state itself in Death, and before spawn there is nothing to
            // animate.
            if(!networkSpawned || isServer) { return; }

            UpdateAnimationData();

            //pawn died on server but not on client yet, turn off simulation
            if(hasAuthority)
            {
                // Only the client that simulates this pawn toggles physics, so a server-side death
                // stops its local prediction.
                SetRigidbodySimulated(IsAlive);
            }
        }

        public Vector2 MoveDirection { get; protected set; }

        //-------------------
        // Actions
        //-------------------

        public event Action<bool> OnDeath;

        protected override void Awake()
        {
            base.Awake();

            // Needs a SpriteRenderer in the children, because the effects and flipping below write
            // to its material and flipX.
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            _spriteRenderer.material = gameObject.GetDesyncMaterial();
            // The interact component is optional here; InteractionInput is the only user.
            TryGetComponent(out _interactScript);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // A client joining after the weapon was equipped receives it in the synced state, so
            // it is parented and wired up locally here.
            if(!isServer && NetworkEquippedWeaponGO)
                LocalEquipWeapon(NetworkEquippedWeaponGO);

            // Starts facing right with an aim point 5 units away; broadcast is off, so nothing is
            // sent at start.
            AimInput(Vector2.right, (Vector2)transform.position + Vector2.right * 5f, false);
        }

        protected void FlipSprite(bool flip)
        {
            // The pivot is mirrored only when facing really changes, because mirroring on every
            // call would swap it back and forth. For example, local x 0.3 becomes -0.3 when
            // flipping.
            if(IsFlipped != flip)
            {
                Vector3 weaponPivotPos = WeaponPivot.localPosition;
                weaponPivotPos.x = -weaponPivotPos.x;
                WeaponPivot.localPosition = weaponPivotPos;

                _spriteRenderer.flipX = flip;
                IsFlipped = flip;
            }

            // The weapon scale sign is set from the absolute value rather than negated, so
            // repeated calls with the same flip keep the same result.
            if(EquippedWeapon && flip)
            {
                Transform weaponTransform = EquippedWeapon.transform;
                Vector3 weaponScale = weaponTransform.localScale;
                weaponScale.x = -Mathf.Abs(weaponScale.x);
                weaponTransform.localScale = weaponScale;

                EquippedWeapon.IsFlipped = true;
            }
            else if(EquippedWeapon)
            {
                Transform weaponTransform = EquippedWeapon.transform;
                Vector3 weaponScale = weaponTransform.localScale;
                weaponScale.x = Mathf.Abs(weaponScale.x);
                weaponTransform.localScale = weaponScale;

                EquippedWeapon.IsFlipped = false;
            }
        }

        public virtual void PlayStepSound()
        {
            AudioManager.PlaySoundAtPosition(transform.position, "steps", _TimeMode, ignoreTimeMode: false);
        }
        #region TimeObject

        /// <summary>
        /// Ticking forward and jumping the sync state to a tick both apply the subclass state for
        /// that tick.
        /// </summary>
        public virtual void DesyncUpdate(int tick)
        {
            ApplyState(tick);
        }

        public virtual void SetSyncObjectStateToTick(int tick)
        {
            ApplyState(tick);
        }
        
        public override bool GetIsPlayer()
        {
            // True only when a controller is set and it is a PlayerController.
            return NetworkPawnController != null && NetworkPawnController as Player.PlayerController != null;
        }

        public override void ChangeVisuals(bool samePhase)
        {
            base.ChangeVisuals(samePhase);

            if(EquippedWeapon)
            {
                // The weapon takes the pawn's material, so it shares the pawn's time visuals.
                EquippedWeapon.SetMaterial(_spriteRenderer.material);

                //Switch the time visual of the gun too
                EquippedWeapon.GetMaterial().SetInt(PixelSnap, 0);
            }
        }

        protected override void LocalSetTimeActive(bool active)
        {
            base.LocalSetTimeActive(active);

            // Velocity is zeroed before simulation is turned off, so the body does not resume with
            // stale motion when reactivated.
            if(!active)
            {
                SetRigidbodyVelocity(Vector2.zero);
            }

            SetRigidbodySimulated(active);
        }

        #endregion

        private void Hook_OnEquippedWeaponGOChanged(GameObject old, GameObject newGO)
        {
            // The server already equipped the weapon in ServerEquipWeapon. Same-object updates are
            // ignored so equip events are not raised twice.
            if(!networkSpawned || isServer || old == newGO) { return; }
            LocalEquipWeapon(newGO);
        }

        public event Action<Weapon_Base> OnWeaponEquip;
        public event Action<Weapon_Base> OnWeaponUnequip;

        /// <summary>
        /// Clients cannot equip directly. They send the weapon's GameObject, which Mirror can pass
        /// in a command, and the server checks it.
        /// </summary>
        public void EquipWeapon(Weapon_Base weapon)
        {
            if(isServer)
                ServerEquipWeapon(weapon);
            else
                CmdServerEquipWeapon(weapon.gameObject);
        }

        private void ServerEquipWeapon(Weapon_Base weaponBase)
        {
            //Same instances, no need to equip
            if(EquippedWeapon == weaponBase) { return; }

            if(EquippedWeapon != null)
            {
                // The old weapon is unequipped with a pickup requested; UnequipWeapon only spawns
                // the pickup when this pawn is the present object.
                UnequipWeapon(EquippedWeapon, true);
            }

            LocalEquipWeapon(weaponBase.gameObject);

            //Do copy logic if lastModified
            if(_timeObjectType == TimeObjectType.PresentObject)
            {
                CreateCopyWeapon(TimeObjectType.Desync);

                //If circle, make copy of that too
                if(_syncCopy != null)
                {
                    CreateCopyWeapon(TimeObjectType.Sync);
                }
            }
        }

        [Command]
        private void CmdServerEquipWeapon(GameObject weaponGameObject)
        {
            if(weaponGameObject == null) { return; }
            if(!weaponGameObject.TryGetComponent(out Weapon_Base weaponBase)) { return; }

            //Weapons held by another pawn can't be taken over
            if(weaponBase.Instigator != null && weaponBase.Instigator != this) { return; }

            ServerEquipWeapon(weaponBase);
        }

        /// <summary>
        /// Runs on the server and on clients. Setting NetworkEquippedWeaponGO on the server is what
        /// replicates the equip.
        /// </summary>
        public void LocalEquipWeapon(GameObject weaponGameObject)
        {
            Weapon_Base weaponBase = weaponGameObject.GetComponent<Weapon_Base>();

            NetworkEquippedWeaponGO = weaponGameObject;
            EquippedWeapon = weaponBase;

            // Instigator is also what CmdServerEquipWeapon checks to refuse taking another pawn's
            // weapon.
            weaponBase.Instigator = this;
            weaponBase.InstigatorTimeObject = this;
            
            //set as parent, idc about position because it's fast
            weaponBase.transform.SetParent(WeaponPivot, false);

            OnWeaponEquip?.Invoke(weaponBase);
        }

        [Server]
        public void UnequipWeapon(Weapon_Base weapon, bool CreatePickup) 
        {
            EquippedWeapon = null;

            // Listeners are told before the weapon object is deactivated and destroyed.
            OnWeaponUnequip?.Invoke(weapon); 

            //Spawn weapon pickup if visual and invoked, otherwise just destroy it
            if(IsPresentObject && CreatePickup)
            {
                var pickup = Pickup_Weapon.Create(weapon.PrefabName);
                pickup.gameObject.transform.position = gameObject.transform.position;

                NetworkServer.Spawn(pickup.gameObject);
            }

            // Deactivated before network destruction so it stops acting immediately on the server.
            weapon.gameObject.SetActive(false);
            NetworkServer.Destroy(weapon.gameObject);
        }

        /// <summary>
        /// Equipping is allowed when empty or when the held weapon has a different PrefabName; a
        /// weapon with the same PrefabName is refused.
        /// </summary>
        public bool CanEquipWeapon(Weapon_Base weapon) => EquippedWeapon == null || EquippedWeapon.PrefabName != weapon.PrefabName;

        protected virtual void CreateCopyWeapon(TimeObjectType objectType)
        {
            if(objectType == TimeObjectType.PresentObject) { throw new Exception("Can't create a presentObjectCopy weapon"); }
            // Without a held weapon there is nothing to copy.
            if(!EquippedWeapon) { return; }

            // Picks the copy that matches the requested type; PresentObject was rejected above.
            var pawnCopy = (Pawn)(objectType == TimeObjectType.Sync ? _syncCopy : _desyncCopy);

            void EquipWeaponOnCopy(GameObject prefab, TimeMode timeMode)
            {
                var newWeaponGameObject = Instantiate(prefab);

                var weaponBase = newWeaponGameObject.GetComponent<Weapon_Base>();
                // Spawned on the network before it is equipped, so the synced weapon reference
                // points to a spawned object.
                NetworkServer.Spawn(newWeaponGameObject);

                //If we are on desync copy, need to equip weapon on the past first, then the desync after the past is equipped
                //Otherwise equip normally
                var pawnToEquip = timeMode == TimeMode.Desynch ? pawnCopy : this;
                pawnToEquip.EquipWeapon(weaponBase);
            }

            EquipWeaponOnCopy(EquippedWeapon.Prefab, TimeMode.Desynch);
        }

        public virtual void MovementInput(Vector2 normalizedDirection)
        {
            HasMovementInput = false;

            MoveDirection = normalizedDirection;
            // Input counts only above a length of 0.1 (squared 0.01). For example, (0.05, 0.05)
            // has a squared length of 0.005, so it is stored but ignored.
            if(normalizedDirection.sqrMagnitude > 0.01f) { HasMovementInput = true; }
        }

        public virtual void AimInput(Vector2 aimDirection, Vector2 aimPoint, bool allowBroadcast = true)
        {
            //Broadcast and store info
            float currTime = UnityEngine.Time.time;
            // Broadcasts are throttled to one per _InputBroadCastDelay (1/60 s), and only the
            // server or the locally controlling client sends them.
            if(allowBroadcast && currTime > _nextInputBroadCastTime)
            {
                if(isServer || IsControlledByLocalPlayer)
                {
                    // Unchanged aim is not resent, so a still mouse costs no traffic.
                    if(aimDirection != AimDirection || AimPoint != aimPoint)
                    {
                        if(isServer)
                            ReceiveAimInput(aimDirection, aimPoint);
                        else
                            CmdBroadcastAimInput(aimDirection, aimPoint);

                        _nextInputBroadCastTime = currTime + _InputBroadCastDelay;
                    }
                }
            }


            // Aim is always stored and applied locally, even when broadcasting is throttled or
            // off.
            AimDirection = aimDirection;
            AimPoint = aimPoint;

            // The dead zone of ±0.15 around perpendicular keeps the current facing. For example, a
            // dot of 0.1 changes nothing, while 0.2 faces right.
            float dot = Vector2.Dot(WeaponPivot.transform.right, aimDirection);
            if(dot > 0.15f) { FlipSprite(false); }
            else if(dot < -0.15f) { FlipSprite(true); }

            // Dead pawns keep their facing but stop aiming the weapon.
            if(EquippedWeapon && IsAlive)
            {
                EquippedWeapon.AimInput(aimDirection, aimPoint);
            }
        }

        private float _InputBroadCastDelay = 1f / 60f;
        [Command]
        protected void CmdBroadcastAimInput(Vector2 dir, Vector2 point)
        {
            ReceiveAimInput(dir, point);
        }

        [ClientRpc(includeOwner = false)]
        protected void ReceiveAimInput(Vector2 dir, Vector2 point)
        {
            //already predicted client side
            if(IsControlledByLocalPlayer && IsPresentObject) { return; }

            // Broadcast is off to stop the received aim from being sent on again.
            AimInput(dir, point, false);
        }
        
        public virtual void PrimaryActionInput(bool enable)
        {
            // Clicks on UI elements do not fire the weapon.
            if(EquippedWeapon && !EventSystem.current.IsPointerOverGameObject())
                EquippedWeapon.PrimaryAction(enable);
        }

        public virtual void SecondaryActionInput(bool enable)
        {
            if(EquippedWeapon)
                EquippedWeapon.SecondaryAction(enable);
        }

        public virtual void TertiaryActionInput(bool enable)
        {
            if(EquippedWeapon)
                EquippedWeapon.TertiaryAction(enable);
        }

        public void InteractionInput(bool enable)
        {
            _interactScript.Interact(enable);
        }

        public Desynched.Time.TimePhysicsObjectReferenceData tpoRefData = new Desynched.Time.TimePhysicsObjectReferenceData();

        //---------------------
        // Knockback and movement
        //---------------------

        [SyncVar(hook = nameof(Hook_IsAlive))]
        public bool IsAlive = true;
        /// <summary>
        /// Uses dirty bit 1 &lt;&lt; 9 and runs Hook_IsAlive on clients.
        /// </summary>
        public bool NetworkIsAlive { get => IsAlive; set => GeneratedSyncVarSetter(value, ref IsAlive, 1UL << 9, Hook_IsAlive); }

        public virtual void ApplyForce(Force force)
        {
            // Zero-duration forces are dropped; CalculateMovement divides by Duration_Total.
            if(force.Duration_Total == 0f) { return; }

            // Only the side with authority simulates the pawn and keeps the force list (the server
            // for pawns no client owns). The server forwards the force to the owning client instead
            // of applying it itself.
            if(hasAuthority || isServer && connectionToClient == null)
            {
                Forces.Add(force);
                return;
            }

            // A server that does not simulate the pawn sends the force to the owning client. A
            // client without authority drops it.
            if(isServer)
                RPC_ApplyForce(connectionToClient, force);
        }

        [TargetRpc]
        private void RPC_ApplyForce(NetworkConnection conn, Force force)
        {
            ApplyForce(force);
        }

        [Server]
        public void StartHitEffect()
        {
            // The server runs the effect locally and tells clients; the RPC skips itself on a host
            // so the effect is not restarted twice.
            StartHitRoutine();
            RPC_StartHitRoutine();
        }

        [ClientRpc]
        void RPC_StartHitRoutine()
        {
            if(isServer) { return; }

            StartHitRoutine();
        }

        void StartHitRoutine()
        {
            // Starting at 1.2, above the clamp of 1, keeps full intensity for about 0.03 s before
            // fading over 0.15 s. A new hit only resets the value; the running coroutine
            // continues.
            _currHitEffect = HitEffectStartValue;
            if(_coroutineHitEffect == null)
                _coroutineHitEffect = StartCoroutine(HitEffectRoutine());
        }

        IEnumerator HitEffectRoutine()
        {
            while(_currHitEffect > 0f)
            {
                yield return null;
                // Each second lowers the value by 1 / 0.15 ≈ 6.67, so the fade is 0.15 s long.
                _currHitEffect -= UnityEngine.Time.deltaTime / HitEffectDuration;
                _spriteRenderer.material.SetFloat(HitEffect, Mathf.Clamp(_currHitEffect, 0f, 1f));
            }

            _coroutineHitEffect = null;
        }

        const float HitEffectStartValue = 1.2f;
        const float HitEffectDuration = 0.15f;

        Coroutine _coroutineHitEffect;
        float _currHitEffect;

        [Server]
        public void StartInvulnerabilityEffect(int ticks)
        {
            StartInvulnerabilityRoutine(ticks);
            // The RPC does not skip the host, but a second call only resets the timers because the
            // coroutine is started once.
            RPC_StartInvulnerabilityRoutine(ticks);
        }

        [ClientRpc]
        void RPC_StartInvulnerabilityRoutine(int ticks)
        {
            StartInvulnerabilityRoutine(ticks);
        }

        void StartInvulnerabilityRoutine(int ticks)
        {
            // Ticks are turned into seconds. For example, 30 ticks at 60 ticks per second give 0.5
            // s.
            _remainingInvulDur = ticks / (float)TimeManager.ticksPerSecond;
            // sin(1.56) is about 1, so the flash starts near full alpha.
            _invulDeltaTimer = 1.56f;

            if(_coroutineInvulnerabilityEffect == null)
                _coroutineInvulnerabilityEffect = StartCoroutine(InvulnerabilityEffectRoutine());
        }

        IEnumerator InvulnerabilityEffectRoutine()
        {
            while(_remainingInvulDur > 0f)
            {
                yield return null;
                // Scaled by CurrentTimeScale, so both the remaining time and the flashing follow
                // this object's time. At 20 radians per second, one flash lasts about 0.31 s.
                float delta = CurrentTimeScale * UnityEngine.Time.deltaTime;
                _remainingInvulDur -= delta;
                _invulDeltaTimer += delta * _invulFlashSpeed;

                float alpha = (float)(Math.Sin(_invulDeltaTimer) + 1) / 2f;
                _spriteRenderer.material.SetFloat(Alpha, alpha);
            }
            
            //cleanup
            _spriteRenderer.material.SetFloat(Alpha, 1f);
            _coroutineInvulnerabilityEffect = null;
        }

        static readonly int PixelSnap = Shader.PropertyToID("PixelSnap");
        
        private float _remainingInvulDur = 0;
        private float _invulDeltaTimer = 0;
        private const float _invulFlashSpeed = 20f;
        Coroutine _coroutineInvulnerabilityEffect;

        public virtual void Death(bool died, int tickDiedAt)
        {
            //If already in this state, return (alive: no death tick, int.MaxValue)
            if(IsAlive == !died && (died ? tickDiedAt : int.MaxValue) == TimeObjectTickData.tickDiedAt) { return; }
            // OnDeath is raised once per change; a death moved to an earlier tick is no new death.
            bool changed = died == (TimeObjectTickData.tickDiedAt == int.MaxValue);

            //copy never invokes this
            if(IsCopy) { throw new Exception("Copy called OnDeath"); }


            // The desync copy mirrors the death tick and last simulated tick, so it must exist
            // here.
            var _desyncPawn = (Pawn)_desyncCopy;

            if(died)
            {
                Debug.Log($"{name} died at tick {tickDiedAt}! {debugTick}");

                //Being predicted on client
                if(CurrentTick != tickDiedAt)
                {
                    SetSyncObjectStateToTick(tickDiedAt);
                    
                    TimeObjectTickData.tickDiedAt = tickDiedAt;
                    _desyncPawn.TimeObjectTickData.tickDiedAt = tickDiedAt;

                    NetworkIsAlive = false;

                    UpdateAnimationData();
                    StoreState(tickDiedAt);
                }
                else //pawn died on local client, fix the VISUAL THIS FRAME
                {
                    TimeObjectTickData.tickDiedAt = tickDiedAt;
                    _desyncPawn.TimeObjectTickData.tickDiedAt = tickDiedAt;
                    NetworkIsAlive = false;

                    UpdateAnimationData();
                    StoreState(tickDiedAt);
                }

                // Physics stops with death; simulation ends at the death tick and the pawn is
                // erased from the tick after it.
                SetRigidbodySimulated(false);

                tpoRefData.lastSimulatedTick = tickDiedAt;
                _desyncPawn.tpoRefData.lastSimulatedTick = tickDiedAt;
                TimeManager.EraseExistence(this, tickDiedAt + 1);
            }
            else
            {
                Debug.Log($"{name} revived!");
                // Revival restores the int.MaxValue "never died" value on the pawn and its desync
                // copy.
                TimeObjectTickData.tickDiedAt = int.MaxValue;
                _desyncPawn.TimeObjectTickData.tickDiedAt = int.MaxValue;
                NetworkIsAlive = true;

                SetRigidbodySimulated(true);
            }

            if(changed) OnDeath?.Invoke(died);
        }

        protected List<Force> Forces = new List<Force>();
        protected abstract void ApplyState(int tick);

        protected abstract void UpdateAnimationData();

        /// <summary>
        /// Walking needs real motion above 0.05, active input and no knockback lock, so being
        /// pushed alone does not play the walk.
        /// </summary>
        protected bool IsWalking => PhysicsData.Velocity.magnitude > 0.05f && HasMovementInput && !MovementIsLockedByKnockback;

        protected virtual void CalculateMovement(float deltaTime)
        {
            Vector2 velocity = Vector2.zero;
            MovementIsLockedByKnockback = false;

            // Forces are aged and summed in one pass, and each is removed once its remaining time
            // is clamped to zero.
            Forces.RemoveAll(force =>
            {
                force.Duration_Remaining -= deltaTime;
                float localDeltaTime = deltaTime;
                if(force.Duration_Remaining < 0f)
                {
                    // localDeltaTime cancels in the two lines below, so each force adds
                    // TotalDistanceMoved / Duration_Total. For example, 2 units over 0.5 s adds 4
                    // units per second.
                    localDeltaTime -= force.Duration_Remaining;
                    force.Duration_Remaining = 0f;
                }

                Vector2 move = force.TotalDistanceMoved * (localDeltaTime / force.Duration_Total);
                velocity += move / localDeltaTime;

                // Any active force with LockMovement blocks player input for this step.
                MovementIsLockedByKnockback |= force.LockMovement;

                return force.Duration_Remaining == 0f;
            });

            // Input speed is added on top of the forces only when not locked and alive.
            if(HasMovementInput && !MovementIsLockedByKnockback && IsAlive)
            {
                velocity += MoveDirection * MoveSpeed;
            }

            SetRigidbodyVelocity(velocity);
        }
    }
}
