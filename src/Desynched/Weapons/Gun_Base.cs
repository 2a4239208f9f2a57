/*
 * Gun behaviour on top of Weapon_Base: each WeaponUpdate auto-fires while the trigger is held on
 * Automatic guns, counts the reload down and refills the magazine when it crosses zero, counts the
 * shot cooldown down, then calls OnWeaponUpdate. TryShoot checks cooldown, reload and an empty
 * magazine before Shoot spawns projectiles, plays recoil and effects locally and spends a round. A
 * client sends its ShotData by Command to its server-side copy, which repeats the checks and
 * bookkeeping; the server spawns and networks the projectiles and has the other clients play the
 * shot effects.
 */
using Desynched.Cam;
using Desynched.Health;
using Desynched.Projectiles;
using Desynched.Time;
using Desynched.Units;
using Mirror;
using UnityEngine;

namespace Desynched.Weapons
{
    public abstract class Gun_Base : Weapon_Base
    {
        /// <summary>
        /// Automatic guns retry TryShoot on every WeaponUpdate while the trigger is held; Manual
        /// guns fire only on the press in PrimaryAction.
        /// </summary>
        [SerializeField] protected GunType _GunType;

        [SerializeField] public Transform Muzzle;
        [SerializeField] protected Transform Handle;

        [Header("Magazine")] [SerializeField] protected int Magazine_TotalCapacity = 6;
        [SerializeField] public float Magazine_ReloadDuration = 1f;
        /// <summary>
        /// Filled in Awake and when a reload finishes, lowered by one per shot on whichever copy
        /// takes it.
        /// </summary>
        [ReadOnly, SerializeField] protected int Magazine_Current;
        /// <summary>
        /// Reload adds to this rather than setting it, so a negative leftover from the last
        /// countdown shortens the next reload, e.g. -0.02 + 1 gives 0.98.
        /// </summary>
        [ReadOnly, SerializeField] public float Magazine_RemainingReloadDuration;
        [SerializeField] protected bool AutoReload = true;

        [Header("Recoil")] [SerializeField] protected float RecoilKnockbackDistance = 0.3f;
        [SerializeField] protected float RecoilKnockbackDuration = 0.1f;
        [SerializeField] protected bool RecoilDisableMovement;

        [Header("Shot")] 
        [Range(0, 100)]
        [SerializeField] protected float Accuracy;
        [SerializeField] protected float TimeBetweenShots = 0.1f;
        /// <summary>
        /// Added to, not set, and counted down past zero, so frame overshoot carries over: 0.01
        /// minus a 0.03 frame leaves -0.02, and the next shot's += 0.1 makes it 0.08.
        /// </summary>
        protected float RemainingShotCooldown;
        [SerializeField] protected float ProjectileSpeed = 15f;
        [SerializeField] protected float ProjectileDamage = 1f;
        [SerializeField] protected int ProjectilesPerShot = 1;
        [SerializeField] protected float KnockbackDistance = 0.5f;
        [SerializeField] protected float KnockbackDuration = 0.1f;
        [SerializeField] protected bool KnockbackDisableMovement;

        protected bool TriggerIsBeingHeld;

        public bool IsReloading;
        public System.Action<bool> OnReloading;
        
        protected enum GunType
        {
            Automatic,
            Manual
        }
        
        protected abstract void ShotFX();

        protected override void Awake()
        {
            base.Awake();

            Magazine_Current = Magazine_TotalCapacity;
        }

        public override void WeaponUpdate(float deltaTime)
        {
            base.WeaponUpdate(deltaTime);
            
            // Auto-fire runs before this update's cooldown countdown, so it sees the value left by
            // the previous update.
            if (TriggerIsBeingHeld && _GunType == GunType.Automatic)
                TryShoot();

            if (IsReloading)
            {
                // The refill, OnReloadEnd and OnReloading(false) happen once, on the update where
                // the countdown crosses from above zero to zero or below.
                if (Magazine_RemainingReloadDuration > 0)
                {
                    Magazine_RemainingReloadDuration -= deltaTime;

                    if (Magazine_RemainingReloadDuration <= 0)
                    {
                        IsReloading = false;
                        Magazine_Current = Magazine_TotalCapacity;

                        OnReloadEnd();
                        OnReloading?.Invoke(false);
                    }
                }
            }

            if (RemainingShotCooldown > 0)
                RemainingShotCooldown -= deltaTime;
            
            OnWeaponUpdate(deltaTime);
        }

        protected virtual void TryShoot()
        {
            if (RemainingShotCooldown > 0)
                return;
            
            if(IsReloading)
                return;
            
            // An empty magazine spends no cooldown; with AutoReload the failed shot starts a
            // reload instead.
            if (Magazine_Current == 0)
            {
                if (AutoReload)
                    Reload();

                return;
            }

            Shoot();   
            RemainingShotCooldown += TimeBetweenShots;
        }

        /// <summary>
        /// Rotates the muzzle's right axis, negated when flipped, about z by the gun's own z angle
        /// plus a fresh random spread; every read rolls a new spread, so each projectile and each
        /// recoil use gets its own.
        /// </summary>
        protected Vector2 ShootDir => Quaternion.Euler(0, 0, transform.eulerAngles.z + (Random.Range(0f, (100 - Accuracy) * 2) - (100 - Accuracy))) * (IsFlipped ? -Muzzle.transform.right : Muzzle.transform.right);

        protected virtual void Shoot()
        {
            SpawnProjectiles(ProjectilesPerShot);
            LocalOnShoot();
            Magazine_Current--;
        }

        public struct ShotData
        {
            public Vector2 Position;
            public Vector2 Direction;

            public ShotData(Vector2 position, Vector2 direction)
            {
                Position = position;
                Direction = direction;
            }
        }

        protected virtual void Reload()
        {
            // Repeated presses while reloading neither add duration nor resend the Command; a full
            // magazine is not checked, so a reload can start anyway.
            if(IsReloading)
                return;

            // The server's copy of a client's gun reloads too, as it checks the client's shots.
            if (!isServer)
                Cmd_Server_Reload();
            
            IsReloading = true;

            Magazine_RemainingReloadDuration += Magazine_ReloadDuration;

            OnReloadStart();

            OnReloading?.Invoke(true);
        }

        protected virtual void OnReloadStart()
        {
            
        }

        protected virtual void OnReloadEnd()
        {
            
        }

        protected virtual void OnWeaponUpdate(float deltaTime)
        {
            
        }
        
        protected virtual void LocalOnShoot()
        {
            Invoke_OnRecoil(ShootDir, MainCamera.Noise.Short);
            // Pushes the instigator opposite the shot by RecoilKnockbackDistance over
            // RecoilKnockbackDuration.
            Instigator.ApplyForce(new Force(RecoilKnockbackDuration, -ShootDir * RecoilKnockbackDistance, RecoilDisableMovement));

            ShotFX();
        }

        protected override void LocalOnMelee(Vector2 pos, float rot)
        {
            // Invoke_OnRecoil multiplies by _camShakeAmount again, so with the default 2 the
            // camera gets ShootDir scaled by 2 * 0.5 * 2 = 2.
            Invoke_OnRecoil(ShootDir * _camShakeAmount * 0.5f, new MainCamera.Noise(200, 1, 0.1f));

            MeleeVisuals(pos, rot);
        }

        /// <summary>
        /// Blends two rotations by distance from the gun to the aim point: at 2 units or less it
        /// follows aimDirection's angle alone, at 3 or more it turns the handle's right axis
        /// (negated right when flipped) from the muzzle toward the aim point, and at 2.5 the lerp
        /// factor is 0.5.
        /// </summary>
        public Quaternion GetTargetHandleRotation(Vector2 aimDirection, Vector2 aimPoint)
        {
            Vector2 aimPointToMuzzle = Muzzle.position - (Vector3)aimPoint;
            float aimDistance = ((Vector2)transform.position - aimPoint).magnitude;
            Vector3 axisVertPlane = Vector3.Cross(aimPointToMuzzle, Vector3.forward);
            var rot = Quaternion.LookRotation(Vector3.forward, IsFlipped ? -axisVertPlane : axisVertPlane);

            var angleUnflipped = Mathf.Atan2(aimDirection.y, aimDirection.x) * Mathf.Rad2Deg;
            var angleFlipped = Mathf.Atan2(-aimDirection.y, -aimDirection.x) * Mathf.Rad2Deg;
            
            var targetRotation = IsFlipped ? Quaternion.AngleAxis(angleFlipped, Vector3.forward) : Quaternion.AngleAxis(angleUnflipped, Vector3.forward);
            var lerpFactor = Mathf.Clamp01(aimDistance - 2);
            return Quaternion.Lerp(targetRotation, rot, lerpFactor);
        }

        public override void AimInput(Vector2 aimDirection, Vector2 aimPoint)
        {
            AimDirection = aimDirection;
            
            Handle.rotation = GetTargetHandleRotation(aimDirection, aimPoint); 
        }

        /// <summary>
        /// A press fires at once for both gun types; releasing clears the hold so Automatic fire
        /// stops.
        /// </summary>
        public override void PrimaryAction(bool enable)
        {
            TriggerIsBeingHeld = enable;
            if (enable)
                TryShoot();
        }

        public override void SecondaryAction(bool enable)
        {
            if (enable)
                TryMelee();
        }

        public override void TertiaryAction(bool enable)
        {
            if(enable)
                Reload();
        }

        /// <summary>
        /// Builds one ShotData per projectile, all from the muzzle with their own spread; the host
        /// spawns them directly, a client asks its server-side copy by Command.
        /// </summary>
        protected void SpawnProjectiles(int amount = 1)
        {
            ShotData[] shotDatas = new ShotData[amount];

            for (int i = 0; i < amount; i++)
                shotDatas[i] = new ShotData(Muzzle.position, ShootDir);

            if(isServer)
                Server_SpawnProjectiles(shotDatas);
            else
                Cmd_Server_SpawnProjectiles(shotDatas);
        }
        
        [Command]
        private void Cmd_Server_SpawnProjectiles(ShotData[] shotDatas)
        {
            // The server's copy of the gun (updated by its pawn) checks the shot as TryShoot does,
            // counts it, and fires it from its own muzzle.
            if (shotDatas == null || shotDatas.Length > ProjectilesPerShot || RemainingShotCooldown > 0 || IsReloading || Magazine_Current == 0)
                return;

            // Only the client's directions are kept; positions come from the server's muzzle.
            for (int i = 0; i < shotDatas.Length; i++)
                shotDatas[i].Position = Muzzle.position;
            Magazine_Current--;
            RemainingShotCooldown += TimeBetweenShots;

            Server_SpawnProjectiles(shotDatas);
        }

        [Command]
        private void Cmd_Server_Reload()
        {
            Reload();
        }

        /// <summary>
        /// Each direction is normalized, then scaled by ProjectileSpeed for velocity and by
        /// KnockbackDistance for the hit's push; after network spawning, an action erasing the
        /// projectile is registered with the instigator's time object.
        /// </summary>
        [Server]
        private void Server_SpawnProjectiles(ShotData[] shotDatas)
        {
            for (int i = 0; i < shotDatas.Length; i++)
            {
                Vector2 direction = shotDatas[i].Direction.normalized;
                var projectile = DebugProjectile.Create(shotDatas[i].Position, direction * ProjectileSpeed, Instigator.gameObject, new StatusEffect
                {
                    Damage = ProjectileDamage,
                    Force = new Force(KnockbackDuration, direction * KnockbackDistance, KnockbackDisableMovement)
                }, InstigatorTimeObject.GetTimeMode());

                NetworkServer.Spawn(projectile.gameObject);

                InstigatorTimeObject.TryRegisterTimeAction(new TimeAction(args =>
                    projectile.EraseExistence()), false);
            }
            
            // One visuals RPC per call, however many projectiles were spawned.
            RPC_ShotVisuals();
        }

        [ClientRpc(includeOwner = false)]
        private void RPC_ShotVisuals()
        {
            //Only for clients other than the shooter's, which played them in LocalOnShoot.
            if (HostPlayedVisuals) return;

            ShotFX();
        }

        /// <summary>
        /// Red shows the muzzle's firing axis, green the aim direction from the muzzle, blue the
        /// aim direction from the instigator.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Debug.DrawRay(Muzzle.position, IsFlipped ? -Muzzle.transform.right * 20f : Muzzle.transform.right * 20f, Color.red);
            Debug.DrawRay(Muzzle.position, AimDirection * 20f, Color.green);

            if (!Instigator)
                return;
            
            Debug.DrawRay(Instigator.transform.position, AimDirection * 20f, Color.blue);
        }
    }
}
