/*
 * Base class for projectiles that exist as a present instance paired with a desynced copy, each
 * keeping the same per-tick record of position, velocity and active flag. On the server, a trigger
 * contact is filtered by CausesCollision and then handled by OnCollision, which damages a hostile
 * unit, hits a lever, or simply stops the shot. Ending a shot always goes through the present
 * instance, which writes the last tick into both instances and erases the projectile from the
 * following tick on. A desynced projectile can create a fresh present projectile from its own
 * position and velocity, which is then simulated forward.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Desynched.Audio;
using Desynched.Health;
using Desynched.Interact;
using Desynched.Network;
using Desynched.Time;
using Desynched.Units;
using Mirror;
using UnityEngine;

namespace Desynched.Projectiles
{
    public abstract class Projectile : TimeObjectTemplate, ITimeObject
    {
        /// <summary>
        /// Static, so every projectile shares it; the first Awake creates it and every later Awake
        /// parents under it.
        /// </summary>
        private static GameObject ProjectileContainer;
        public GameObject Instigator;
        protected StatusEffect StatusEffect;
        public GameObject Prefab;
        /// <summary>
        /// Per-tick physics states plus lastSimulatedTick; ReactivateProjectile resumes simulation
        /// from that tick.
        /// </summary>
        protected TimePhysicsObjectReferenceData tpoRefData = new();
        private TimePhysicsObject2D _tpo;

        protected override void Awake()
        {
            base.Awake();
            
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            _spriteRenderer.material = gameObject.GetDesyncMaterial();

            // Unity's implicit bool on a GameObject is also false once the object is destroyed, so
            // a destroyed container is replaced rather than used.
            if (!ProjectileContainer)
            {
                ProjectileContainer = new GameObject("Projectiles");
            }

            _tpo = GetComponent<TimePhysicsObject2D>();

            transform.SetParent(ProjectileContainer.transform);
        }

        /// <summary>
        /// An inactive projectile records nothing and returns false; otherwise the tick's state is
        /// stored and the current active flag is returned.
        /// </summary>
        public bool SyncUpdate(int tick, float deltaTime)
        {
            if (!IsActive)
                return false;
           
            CurrentTick = tick;
            
            StoreState(tick);
                        
            return IsActive;
        }

        public virtual void InitializeProjectile(Vector2 startVelocity, StatusEffect statusEffect, GameObject instigator)
        {
            // The tag is copied from the instigator so that PlayEffectsOnCollision's
            // CompareTag("Enemy") reflects the shooter's side.
            tag = instigator.tag;

            InitPhysicsData(new PhysicsData(startVelocity, true));
            
            StatusEffect = statusEffect;
            Instigator = instigator;
            NetworkIsActive = true;
            gameObject.layer = LayerMask.NameToLayer("SynchedProjectile");
            CurrentTick = TimeManager.syncTick;
        }
        
        /// <summary>
        /// This instance becomes the desynced side: a new present projectile is instantiated at the
        /// same pose, linked both ways through _desyncCopy and _presentObject, given the same
        /// velocity and effect, spawned, simulated, and returned.
        /// </summary>
        public virtual Projectile InitializeProjectileFromPast(Vector2 startVelocity, StatusEffect statusEffect, GameObject instigator)
        {
            tag = instigator.tag;
            StatusEffect = statusEffect;
            NetworkIsActive = true;
            Instigator = instigator;
            Network_timeObjectType = TimeObjectType.Desync;
            Network_TimeMode = TimeMode.Desynch;
            gameObject.layer = LayerMask.NameToLayer("DesynchedProjectile");
            TimeManager.UpdateTimeObjectState(this);
            var tr = transform;
            var projectileObject = Instantiate(Prefab, tr.position, tr.rotation);
            var projectile = projectileObject.GetComponent<Projectile>();
            projectile._desyncCopy = this;
            _presentObject = projectile;
            projectile.InitializeProjectile(startVelocity, statusEffect, instigator);
            projectile.ApplyPhysicsData();
            // Prefab is copied so the new projectile can instantiate copies of its own later.
            projectile.Prefab = Prefab;
            projectile.Network_TimeMode = TimeMode.Synch;
            
            NetworkServer.Spawn(projectileObject);
            
            // Passes -1 as the last simulated tick, where ReactivateProjectile passes
            // tpoRefData.lastSimulatedTick.
            TimePhysics.SimulateProjectile(projectile._tpo, projectile, -1);

            return projectile;
        }
        
        public virtual void SetStatusEffect(StatusEffect statusEffect)
        {
            StatusEffect = statusEffect;
        }
        
        /// <summary>
        /// Mirror's ServerCallback makes this a silent no-op on clients, so collisions are resolved
        /// only on the server.
        /// </summary>
        [ServerCallback]
        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            if (!IsActive)
                return;
            
            if (CausesCollision(other))
            {
                OnCollision(other);
            }
        }

        public bool CausesCollision(Collider2D other)
        {
            return CausesCollision(other.gameObject);
        }

        /// <summary>
        /// Friendly and untagged objects (walls) count as a collision, so shots stop on them,
        /// while neutral and allied units let them pass. Any other reaction value throws.
        /// </summary>
        public virtual bool CausesCollision(GameObject other)
        {
            switch (Instigator.GetUnitReaction(other))
            {
                case UnitReaction.Neutral:
                case UnitReaction.Allied:
                    return false;
                case UnitReaction.None:
                case UnitReaction.Friendly:
                case UnitReaction.Hostile:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OnCollision(Collider2D other)
        {
            // A null collider is passed on as a null GameObject rather than dereferenced here.
            OnCollision(other?.gameObject);
        }

        public virtual void OnCollision(GameObject other)
        {
            //Client side collision ended projectile life, don't check for server
            if (!IsActive)
                return;

            //If during sync time, client side collision has already ended projectile life, don't run server check
            if (IsCopy && TimeManager.TimeMode == TimeMode.Synch && CurrentTick == TimeManager.syncTick)
                return;


            // Damage needs both conditions: a friendly or neutral object that has EntityHealth is
            // not damaged and falls through to the lever check or the plain stop.
            if (Instigator.GetUnitReaction(other) == UnitReaction.Hostile
                && other.TryGetComponent(out EntityHealth healthComponent))
            {
                OnCollisionHealthScript(healthComponent);
                return;
            }
            
            if (other.TryGetComponent(out Lever lever))
            {
                OnCollisionLever(lever);
                return;
            }
            
            // Anything else, such as walls and untagged objects, just plays the effect and ends
            // the shot.
            PlayEffectsOnCollision(_TimeMode);
            DeactivateProjectile();
        }

        
        private void OnCollisionHealthScript(EntityHealth healthComponent)
        {
            // The shot ends only when TryDealDamage reports true; otherwise it keeps flying.
            // ReactivateProjectile is handed over as the callback.
            if (StatusEffect.TryDealDamage(StatusEffect, this, healthComponent, ReactivateProjectile))
            {
                PlayEffectsOnCollision(_TimeMode);
                DeactivateProjectile();
            }
        }

        private void OnCollisionLever(Lever lever)
        {
            var presentLever = lever.GetPresentObject();
            //If the projectile is desynced and hits a present lever
            var timeAction = new TimeAction(null, null, null, presentLever, presentLever, ReactivateProjectile);
            // A desynced shot whose action cannot be registered plays the effect but neither
            // triggers the lever nor ends, so it keeps travelling.
            if (_TimeMode == TimeMode.Desynch && !this.CanRegisterTimeAction(timeAction))
            {
                PlayEffectsOnCollision(_TimeMode);
                return;
            }

            lever.OnHitByProjectile(_TimeMode, CurrentTick);
            this.TryRegisterTimeAction(timeAction, false);

            PlayEffectsOnCollision(_TimeMode);
            DeactivateProjectile();
        }

        /// <summary>
        /// End-of-life bookkeeping always runs on the present instance, because
        /// ProjectileSetEndLifetime updates both sides through _desyncCopy.
        /// </summary>
        protected virtual void DeactivateProjectile()
        {
            if (IsCopy)
            {
                ((Projectile) _presentObject).ProjectileSetEndLifetime(CurrentTick);
            }
            else
            {
                ProjectileSetEndLifetime(CurrentTick);
            }
        }
        
        public virtual void OnHitByMeleeAttack(GameObject instigator)
        {
            // Only a melee attack from a unit hostile to this shot's instigator destroys it.
            if (Instigator.GetUnitReaction(instigator) == UnitReaction.Hostile)
            {
                PlayEffectsOnCollision(_TimeMode);
                DeactivateProjectile();
            }
        }

        [Server]
        protected virtual void PlayEffectsOnCollision(TimeMode timeMode)
        {
            var hostile = CompareTag("Enemy");
            
            LocalPlayCollisionEffect(timeMode, hostile);
            RPC_PlayCollisionEffect(timeMode, hostile);
        }

        /// <summary>
        /// The server has already played the effect locally, and the other clients get it through
        /// this RPC.
        /// </summary>
        [ClientRpc(includeOwner = false)]
        private void RPC_PlayCollisionEffect(TimeMode timeMode, bool hostile)
        {
            if (isServer) return;
            LocalPlayCollisionEffect(timeMode, hostile);
        }
        
        protected virtual void LocalPlayCollisionEffect(TimeMode timeMode, bool hostile){}

        /// <summary>
        /// A copy forwards to the present instance. The present instance turns time activity back
        /// on and resimulates from the lastSimulatedTick stored when it ended.
        /// </summary>
        protected virtual void ReactivateProjectile()
        {
            if (IsCopy)
            {
                ((Projectile) _presentObject).ReactivateProjectile();
            }
            else
            {
                SetTimeActive(true);    
                TimePhysics.SimulateProjectile(_tpo, this, tpoRefData.lastSimulatedTick);
            }
        }

        /// <summary>
        /// Example: ending at tick 40 sets lastActiveTick and lastSimulatedTick to 40 on both
        /// instances, keeps the state at 40, and erases existence from tick 41.
        /// </summary>
        protected virtual void ProjectileSetEndLifetime(int tick)
        {
            var desyncedProjectile = (Projectile) _desyncCopy;
            
            TimeObjectTickData.lastActiveTick = tick;
            tpoRefData.lastSimulatedTick = tick;
            
            desyncedProjectile.TimeObjectTickData.lastActiveTick = tick;
            desyncedProjectile.tpoRefData.lastSimulatedTick = tick;
            
            SetTimeActive(false);
            
            TimeManager.EraseExistence(this,tick + 1);
        }

        /// <summary>
        /// Both overrides tie rigidbody simulation to the time-active flag; SetTimeActive changes
        /// the rigidbody before the base call, while this method does it after.
        /// </summary>
        protected override void LocalSetTimeActive(bool active)
        {
            base.LocalSetTimeActive(active);
            SetRigidbodySimulated(active);
        }

        public override void SetTimeActive(bool active)
        {
            SetRigidbodySimulated(active);
            base.SetTimeActive(active);
        }

        /// <summary>
        /// Assumes a desync copy already exists, since the same snapshot is written into both
        /// instances along with their tick ranges and active flags.
        /// </summary>
        public override void StoreState(int tick)
        {
            var desyncedProjectile = (Projectile) _desyncCopy;
            var timeState = new PhysicsTimeState { position = transform.position, velocity = PhysicsData.Velocity };
            
            desyncedProjectile.tpoRefData.pTimeStatesDict[tick] = timeState;
            desyncedProjectile.tpoRefData.UpdateTickRange(tick);
            
            tpoRefData.pTimeStatesDict[tick] = timeState;
            tpoRefData.UpdateTickRange(tick);

            desyncedProjectile.TimeObjectTickData.UpdateActiveTickRange(tick);
            TimeObjectTickData.UpdateActiveTickRange(tick);

            var projectileTimeState = new TimeState(){active = IsActive};

            desyncedProjectile._timeStates[tick] = projectileTimeState;
            
            _timeStates[tick] = projectileTimeState;
        }

        public void DesyncUpdate(int tick)
        {
            ApplyState(tick);
        }

        /// <summary>
        /// Only desync copies are supported, and at most one per projectile. The copy mirrors this
        /// instance's effect, instigator, tag and pose, and starts at the desync tick.
        /// </summary>
        protected override void CreateCopy(TimeObjectType timeObjectType)
        {
            if (timeObjectType == TimeObjectType.Sync)
            {
                throw new Exception("SyncObjects not yet implemented for Projectiles");
            }
            
            if(_desyncCopy != null)
            {
                throw new Exception($"{name} tried to create multiple desync copies");
            }

            var presentTransform = transform;

            var projectileDesyncObject = Instantiate(Prefab, presentTransform.position, presentTransform.rotation);

            _desyncCopy = projectileDesyncObject.GetComponent<Projectile>();

            var desyncCopy = (Projectile) _desyncCopy;
            desyncCopy.name = name + "DESYNC_COPY";
            desyncCopy.Network_timeObjectType = timeObjectType;
            desyncCopy._presentObject = this;
            desyncCopy.StatusEffect = StatusEffect;
            desyncCopy.gameObject.layer = LayerMask.NameToLayer("DesynchedProjectile");
            desyncCopy.Network_TimeMode = TimeMode.Desynch;
            desyncCopy.Instigator = Instigator;
            desyncCopy.tag = tag;
            desyncCopy.NetworkIsActive = true;
            desyncCopy.CurrentTick = TimeManager.desyncTick;
            
            NetworkServer.Spawn(desyncCopy.gameObject);
        }

        public override bool GetIsProjectile()
        {
            return true;
        }

        /// <summary>
        /// Per-tick active flags; HasTickAndTimeState checks for an entry here.
        /// </summary>
        private Dictionary<int, TimeState> _timeStates = new();

        private struct TimeState
        {
            public bool active;
        }

        public bool HasTickAndTimeState(int tick)
        {
            // Example: with lastActiveTick 40, tick 41 returns false even if a state was stored
            // for it.
            return tick <= TimeObjectTickData.lastActiveTick && _timeStates.TryGetValue(tick, out _);
        }
         
        public void SetSyncObjectStateToTick(int tick)
        {
            ApplyState(tick);
        }

        /// <summary>
        /// Expects the tick to be recorded in tpoRefData; it moves the projectile to the stored
        /// position and restores the stored velocity.
        /// </summary>
        private void ApplyState(int tick)
        {
            _timeStates.TryGetValue(tick, out _);
            UpdatePosition(tpoRefData.pTimeStatesDict[tick].position, 0.25f);
            SetRigidbodyVelocity(tpoRefData.pTimeStatesDict[tick].velocity);
        }
        
        protected override void SetVisible(bool visible)
        {
            // Toggles only the GameObject holding the SpriteRenderer found in Awake.
            _spriteRenderer.gameObject.SetActive(visible);
        }
    }
}
