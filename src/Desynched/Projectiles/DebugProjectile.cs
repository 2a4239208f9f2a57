/*
 * Spawns the debug projectile from a prefab in Resources and sets it up in one of two ways. When
 * both the requested and the global time mode are Desynch, it starts from the past through
 * InitializeProjectileFromPast; otherwise it starts normally. The Transform overload forwards its
 * position and defaults to Synch. On collision it emits a one-shot particle effect whose name ends
 * in Hostile or Friendly.
 */
using Desynched.Health;
using Desynched.Particles;
using Desynched.Time;
using UnityEngine;

namespace Desynched.Projectiles
{
    public class DebugProjectile : Projectile
    {
        public static DebugProjectile Create(Vector2 position, Vector2 startVelocity, GameObject instigator, StatusEffect statusEffect, TimeMode timeMode)
        {
            var projectilePrefab = Resources.Load<GameObject>("NetworkPrefabs/Projectiles/DebugProjectile");
            if (!projectilePrefab)
            {
                // A missing prefab ends creation with an exception before anything is
                // instantiated.
                throw new System.Exception("Prefab 'DebugProjectile' not found.");
            }
            var projectileGO = Instantiate(projectilePrefab, position, Quaternion.identity);
            var projectile = projectileGO.GetComponent<Projectile>();
            projectile.Prefab = projectilePrefab;
            
            // Example: a Desynch request while TimeManager is in Synch falls to the normal
            // InitializeProjectile branch.
            if (timeMode == TimeMode.Desynch && TimeManager.TimeMode == TimeMode.Desynch)
            {
                projectile.InitializeProjectileFromPast(startVelocity, statusEffect, instigator);
            }
            else
            {
                projectile.InitializeProjectile(startVelocity, statusEffect, instigator);
            }

            // The component is fetched as Projectile, so this cast yields null if the prefab's
            // Projectile is not a DebugProjectile.
            return projectile as DebugProjectile;
        }
        
        public static DebugProjectile Create(Transform transform, Vector2 startVelocity, GameObject instigator, StatusEffect statusEffect, TimeMode timeMode = TimeMode.Synch)
        {
            return Create(transform.position, startVelocity, instigator, statusEffect, timeMode);
        }

        protected override void LocalPlayCollisionEffect(TimeMode timeMode, bool hostile)
        {
            string hostileString = hostile ? "Hostile" : "Friendly";
            ParticleManager.EmitOnce($"FX_DebugProjectile_Explosion_{hostileString}", transform.position, timeMode);
        }
    }
}
