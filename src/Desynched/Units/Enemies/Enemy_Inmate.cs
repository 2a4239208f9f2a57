/*
 * An enemy pawn that damages whatever it collides with while charging. StartCharging sets the
 * charging flag and stores the status effect to apply, on this pawn and on its desync copy. While
 * charging, each enter or stay collision reported by the sibling CollisionListener tries to apply
 * that effect to the other object's EntityHealth. Present objects then also raise
 * OnChargeCollision. The charging and flexing flags reach the animator through the AnimationData
 * snapshot, and ApplyState restores the charging flag from the state recorded for a tick.
 */
using UnityEngine;
using System;
using Desynched.Health;

namespace Desynched.Units.Enemies
{
    public class Enemy_Inmate : EnemyPawn
    {
        private CollisionListener _collisionListener;

        private static readonly int hash_IsCharging = Animator.StringToHash("IsCharging");
        private static readonly int hash_IsFlexing = Animator.StringToHash("IsFlexing");

        public bool IsCharging;
        public bool IsFlexing;

        public event Action OnChargeCollision;

        private StatusEffect _statusEffectOnCollision;

        protected override void UpdateAnimationData()
        {
            TrySetAnimationData(new AnimationData
            {
                IsWalking = IsWalking,
                IsDead = !IsAlive,
                IsCharging = IsCharging,
                IsFlexing = IsFlexing,

                StateTime = _animator.GetCurrentAnimatorStateInfo(0).length
            }
        );
        }

        protected override void ApplyAnimations()
        {
            _animator.SetBool(hash_IsWalking, AnimationData.IsWalking);
            _animator.SetBool(hash_IsDead, AnimationData.IsDead);
            _animator.SetBool(hash_IsCharging, AnimationData.IsCharging);
            _animator.SetBool(hash_IsFlexing, AnimationData.IsFlexing);

            _animator.speed = CurrentTimeScale;
        }

        protected override void Awake()
        {
            base.Awake();

            _collisionListener = GetComponent<CollisionListener>();
        }

        private void OnCollision(Collision2D collision2D)
        {
            // Collisions while not charging do nothing, so ordinary contact deals no damage.
            if (!IsCharging) return;

            if (collision2D.gameObject.TryGetComponent(out EntityHealth entityHealth))
            {
                // OnCollisionStay also routes here, so contact lasting several physics steps tries
                // to apply the effect on each step; StatusEffect.TryDealDamage decides whether it
                // lands.
                StatusEffect.TryDealDamage(_statusEffectOnCollision, this, entityHealth);
            }

            // Only the present object raises the event; copies replaying the timeline still deal
            // damage but stay silent.
            if (IsPresentObject) OnChargeCollision?.Invoke();
        }

        protected override void ApplyState(int tick)
        {
            base.ApplyState(tick);

            _timeStates.TryGetValue(tick, out TimeState timeState);

            // Only the charging flag is copied back from the recorded animation data, so collision
            // damage during replay follows the recorded charge.
            IsCharging = timeState.animationData.IsCharging;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribing here relies on Awake having already fetched _collisionListener;
            // OnDisable removes the same two handlers.
            _collisionListener.OnCollisionEnter += OnCollision;
            _collisionListener.OnCollisionStay += OnCollision;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _collisionListener.OnCollisionEnter -= OnCollision;
            _collisionListener.OnCollisionStay -= OnCollision;
        }

        public void StartCharging(StatusEffect statusEffect)
        {
            IsCharging = true;
            _statusEffectOnCollision = statusEffect;
            ((Enemy_Inmate)_desyncCopy)._statusEffectOnCollision = statusEffect;
        }
    }
}
