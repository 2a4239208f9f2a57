/*
 * Designer-editable asset holding tuning values for an enemy type, grouped under inspector headers
 * for shooting, explode-on-death and melee charging.
 */
using UnityEngine;

namespace Desynched.AI
{
    [CreateAssetMenu(menuName = "AI/EnemyStats")]
    public class EnemyStats : ScriptableObject
    {
        /// <summary>
        /// attackRange and aggroRange are compared inclusively against 2D distances between pawn
        /// and closest player by the range decisions.
        /// </summary>
        public float attackRange;
        public float aggroRange;
        public int magCapacity;
        public float reloadTime;
        public float shotDelay;
        [Header("ExplodeOnDeath")]
        public float explodeRadius;
        public float explodeProjectileCount;
        public float explodeProjectileDamage;
        public float explodeProjectileSpeed;
        
        [Header("MeleeCharger")]
        public int chargeDelay;
        public float chargeSpeed;
        public float meleeDamage;
        public float knockBackDistance;
        public float knockBackDuration;
        public bool knockBackDisableMovement;
    }
}
