/*
 * Networked weapon base acting for a Pawn, its Instigator: subclasses turn primary, secondary,
 * tertiary and aim input into actions, and WeaponUpdate, given a delta time, copies the
 * instigator's time scale and counts the melee cooldown down. Awake caches the child
 * SpriteRenderer and Animator and loads the weapon's prefab from Resources by PrefabName. A melee
 * swing plays its effects locally at once; the host resolves it directly, while a client sends it
 * to its server-side copy, which rechecks the cooldown. The server damages what overlaps the
 * swing, notifies projectiles, and has other clients play the effects.
 */
using System;
using System.Collections.Generic;
using Desynched.Cam;
using Desynched.Health;
using Desynched.Particles;
using Desynched.Projectiles;
using Desynched.Time;
using Desynched.Units;
using Desynched.Weapons;
using Mirror;
using UnityEngine;

namespace Desynched.Weapons
{
    public abstract class Weapon_Base : NetworkBehaviour
    {
        /// <summary>
        /// Read without null checks by WeaponUpdate and the melee path, so it must be set before
        /// either runs.
        /// </summary>
        [ReadOnly] public Pawn Instigator;
        [ReadOnly] public ITimeObject InstigatorTimeObject;
        [ReadOnly] public GameObject Prefab;
        /// <summary>
        /// Resources.Load paths are relative to a Resources folder, so the prefab must sit at
        /// NetworkPrefabs/Weapons/ plus this name there, or Awake throws.
        /// </summary>
        public string PrefabName;

        public const string PATH_WEAPONS = "NetworkPrefabs/Weapons/";
        /// <summary>
        /// Scales every vector passed to OnRecoil.
        /// </summary>
        [SerializeField] protected float _camShakeAmount = 2f;


        protected SpriteRenderer _spriteRenderer;
        protected Animator _animator;

        protected Vector2 AimDirection;

        protected float CurrentTimeScale;

        [Header("Melee")] [SerializeField] protected float MeleeCooldown = 0.35f;
        /// <summary>
        /// Increased by MeleeCooldown per swing and counted down past zero, so frame overshoot
        /// carries into the next cooldown.
        /// </summary>
        [ReadOnly] protected float MeleeCooldownRemaining;
        [SerializeField] protected float MeleeRadius = 0.5f;
        [SerializeField] protected float MeleeDamage = 2f;
        [SerializeField] protected float MeleeOffset = 2f;

        [SerializeField] protected float MeleeKnockBackDistance = 1f;
        [SerializeField] protected float MeleeKnockBackDuration = 0.5f;
        [SerializeField] protected bool MeleeKnockBackDisablesMovement = true;

        /// <summary>
        /// Guns read this to mirror their muzzle direction.
        /// </summary>
        [HideInInspector] public bool IsFlipped;

        public abstract void PrimaryAction(bool enable);

        public abstract void SecondaryAction(bool enable);

        public abstract void TertiaryAction(bool enable);

        public abstract void AimInput(Vector2 aimDirection, Vector2 aimPoint);

        public event Action<Vector2, MainCamera.Noise> OnRecoil;

        protected void Invoke_OnRecoil(Vector2 direction, MainCamera.Noise noise)
        {
            OnRecoil?.Invoke(direction * _camShakeAmount, noise);
        }

        protected virtual void Awake()
        {
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            _animator = GetComponentInChildren<Animator>();
            Prefab = Resources.Load<GameObject>(PATH_WEAPONS + PrefabName);

            if (!Prefab)
                throw new Exception("Prefab not assigned! PrefabName wrong, or Prefab in wrong folder?");
        }

        public virtual void WeaponUpdate(float deltaTime)
        {
            CurrentTimeScale = Instigator.CurrentTimeScale;

            if (MeleeCooldownRemaining > 0)
                MeleeCooldownRemaining -= deltaTime;
        }
        

        public void SetMaterial(Material material)
        {
            _spriteRenderer.material = material;
        }

        public Material GetMaterial()
        {
            return _spriteRenderer.material;
        }

        protected void TryMelee()
        {
            if (MeleeCooldownRemaining > 0)
                return;
            
            Melee();

            MeleeCooldownRemaining += MeleeCooldown;
        }

        protected void Melee()
        {
            Transform t = Instigator.transform;

            // Swing centre sits two units along AimDirection from the instigator: at (0,0) aiming
            // (1,0) it is (2,0).
            Vector2 origin = (Vector2) t.position + AimDirection * 2f;
            // Signed angle in degrees from the instigator's right axis to AimDirection, as
            // atan2(cross, dot) times 57.29578: right (1,0) and aim (0,1) give atan2(1, 0), which
            // is 90.
            float rotation = (float)(57.29578 * System.Math.Atan2(t.right.x * AimDirection.y - t.right.y * AimDirection.x, Vector2.Dot(t.right, AimDirection)));

            if(isServer)
                Server_Melee(origin, rotation);
            else
                Cmd_Server_Melee(origin, rotation);
        
            // Effects play locally before the server resolves the hit.
            LocalOnMelee(origin, rotation);
        }

        [Command]
        protected void Cmd_Server_Melee(Vector2 pos, float rotation)
        {
            // The server's copy of the weapon (updated by its pawn) checks the cooldown as TryMelee
            // does, and the swing lands where its own instigator stands and aims.
            if (MeleeCooldownRemaining > 0)
                return;
            // The client's position is ignored, but its rotation is passed on for the effects.
            MeleeCooldownRemaining += MeleeCooldown;

            Server_Melee((Vector2) Instigator.transform.position + AimDirection * 2f, rotation);
        }

        protected void Server_Melee(Vector2 pos, float rotation)
        {
            MeleeAttack(pos, MeleeRadius);

            ClientOnMelee(pos, rotation);
        }

        protected virtual void MeleeAttack(Vector2 position, float radius)
        {
            // Targets only the instigator's time layer: Synch hits "Synched" and
            // "SynchedProjectile", any other mode "Desynched" and "DesynchedProjectile".
            string synchString = InstigatorTimeObject.GetTimeMode() == TimeMode.Synch ? "Synched" : "Desynched";
            int layerMask = LayerMask.GetMask(synchString, synchString + "Projectile");

            var filter = new ContactFilter2D();

            filter.SetLayerMask(layerMask);
            // Trigger colliders are counted as hits too.
            filter.useTriggers = true;

            // One effect is shared by every hit; its knockback runs along AimDirection.
            var effect = new StatusEffect
            {
                Damage = MeleeDamage,
                Force = new Force(MeleeKnockBackDuration, MeleeKnockBackDistance * AimDirection, MeleeKnockBackDisablesMovement)
            };
        
            List<Collider2D> results = new List<Collider2D>();

            if(Physics2D.OverlapCircle(position, radius, filter, results) > 0)
            {
                foreach (var collider in results)
                {
                    // Projectile is tested first, so a collider with both components is only
                    // notified as a projectile; colliders with neither are skipped.
                    if(collider.TryGetComponent(out Projectile projectile))
                    {
                        projectile.OnHitByMeleeAttack(Instigator.gameObject);
                    }
                    else if(collider.TryGetComponent(out EntityHealth health))
                    {
                        StatusEffect.TryDealDamage(effect, InstigatorTimeObject, health);
                    }
                }
            }
        }

        [ClientRpc(includeOwner = false)]
        private void ClientOnMelee(Vector2 pos, float rot)
        {
            if (HostPlayedVisuals) return;
            MeleeVisuals(pos, rot);
        }

        /// <summary>
        /// On the host, its own weapons and the AI's already played their visuals locally
        /// (LocalOnMelee, LocalOnShoot), so their includeOwner = false RPCs skip them there.
        /// </summary>
        protected bool HostPlayedVisuals => isServer && (hasAuthority || connectionToClient == null);
        
        protected virtual void LocalOnMelee(Vector2 pos, float rot)
        {
            // Invoke_OnRecoil scales by _camShakeAmount again, so the default 2 gives AimDirection
            // * 2.
            Invoke_OnRecoil(AimDirection * _camShakeAmount * 0.5f, new MainCamera.Noise(200, 1, 0.1f));

            MeleeVisuals(pos, rot);
        }

        protected virtual void MeleeVisuals(Vector2 pos, float rot)
        {
            // Effects always use Synch time, whatever the instigator's mode.
            ParticleManager.EmitOnce("FX_Hit_Star", pos, rot, TimeMode.Synch);
            ParticleManager.EmitOnce("FX_Dust_Ring", pos, rot, TimeMode.Synch);
        }
    }
}
