/*
 * Value type for one hit's damage, healing, attached ongoing effect and force, with field-by-field
 * equality. TryDealDamage applies it to an EntityHealth at the instigator's tick. It also
 * registers a TimeAction whose callbacks reverse or reapply that exact hit, so the time system can
 * undo or replay it on the target's present object. It refuses when the target is invulnerable,
 * when a non-present instigator acts at the sync tick in sync mode, or, in desync mode, when
 * either registration check fails.
 */
using System;
using Desynched.Units;
using Desynched.Time;
using UnityEngine;

namespace Desynched.Health
{
    public struct StatusEffect : IEquatable<StatusEffect>
    {
        public float Damage;
        public float Healing;
        public IStatusEffect IStatusEffect;
        public Force Force;

        /// <summary>
        /// No damage, healing, ongoing effect or force; ticks that do nothing return this.
        /// </summary>
        public static StatusEffect Empty()
        {
            return new StatusEffect()
            {
                Damage = 0, Healing = 0, IStatusEffect = null,Force = null
            };
        }

        public bool Equals(StatusEffect other)
        {
            // Floats compare exactly; IStatusEffect and Force go through object.Equals, so
            // reference equality unless those types override it.
            return Damage.Equals(other.Damage) &&
                   Healing.Equals(other.Healing) && Equals(IStatusEffect, other.IStatusEffect) &&
                   Equals(Force, other.Force);
        }

        public override bool Equals(object obj)
        {
            return obj is StatusEffect other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Combines the field hashes with a multiply-and-xor chain; null references contribute
            // 0, consistent with Equals.
            return (((Damage.GetHashCode() * 397) ^ Healing.GetHashCode()) * 397 ^
                    (IStatusEffect != null ? IStatusEffect.GetHashCode() : 0)) * 397 ^
                   (Force != null ? Force.GetHashCode() : 0);
        }

        public static bool operator ==(StatusEffect left, StatusEffect right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(StatusEffect left, StatusEffect right)
        {
            return !left.Equals(right);
        }

        public static bool TryDealDamage(StatusEffect effect, ITimeObject instigator, EntityHealth entityHealth, Action OnTargetUndo = null)
        {
            // Invulnerability is checked at the instigator's tick, not the present one.
            if (entityHealth.GetIsInvulnerable(instigator.CurrentTick))
            {
                UnityEngine.Debug.LogWarning($"{entityHealth} is invulnerable!");
                return false;
            }

            // An instigator that is not the present object, acting exactly at the sync tick while
            // in Synch mode, is turned away before anything is applied.
            if (!instigator.GetIsPresentObject() && TimeManager.TimeMode == TimeMode.Synch && instigator.CurrentTick == TimeManager.syncTick)
            {
                return false;
            }

            // The hit is recorded against the target's present object and its copy id; an id of -1
            // throws.
            var target = entityHealth.GetComponent<ITimeObject>()?.GetPresentObject();
            int copyId = target.GetCopyId();
            // Captured so the callbacks always use the tick of the hit, not a later one.
            int currentTick = instigator.CurrentTick;
            if (copyId == -1)
                throw new Exception( "No desync copy exists" );
            
            // The callbacks capture effect, tick and copy id, so an undo or replay reverses or
            // reapplies exactly this hit.
            TimeAction action = new TimeAction(
                args =>
                {
                    entityHealth?.ReverseStatusEffect(effect, currentTick, copyId, args);
                },
                args =>
                {
                    entityHealth?.ReverseStatusEffect(effect, currentTick, copyId, args);
                },
                args =>
                {
                    entityHealth?.ReceiveStatusEffect(effect, currentTick, copyId, args);
                },
                effect, target, OnTargetUndo);

            if (instigator.GetTimeMode() == TimeMode.Desynch)
            {
                // In time-machine mode, the check happens before applying the effect. A rejected
                // action must not leave damage that can never be undone. A copy replaying a hit
                // its present object already dealt is rejected too, at the copy's tick.
                if (!instigator.CanRegisterTimeAction(action) || !TimeManager.CanRegisterTimeAction(instigator.GetPresentObject(), action))
                    return false;
                
                entityHealth.ReceiveStatusEffect(effect, currentTick, copyId, new TimeActionArgs()
                {
                    TimeMode = instigator.GetTimeMode(),
                    TimeActionMode = TimeActionMode.Realtime
                });
                if (!instigator.TryRegisterTimeAction(action, false))
                    throw new Exception("failed to register timeaction, even though we just confirmed that we can");
            }
            else
            {
                // Outside desync mode the effect is applied first and registration is attempted
                // afterwards with its result ignored, so the hit counts either way.
                entityHealth.ReceiveStatusEffect(effect, currentTick, copyId, new TimeActionArgs()
                {
                    TimeMode = instigator.GetTimeMode(),
                    TimeActionMode = TimeActionMode.Realtime
                });
                instigator.TryRegisterTimeAction(action, false);
            }
            return true;
        }
    }
}
