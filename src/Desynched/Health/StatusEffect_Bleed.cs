/*
 * Damage-over-time effect that counts its ticks down and deals DamagePerTick each time the
 * remaining count reaches a multiple of 50, with nothing on apply or remove.
 */
namespace Desynched.Health
{
    public class StatusEffect_Bleed : StatusEffect_Base, IStatusEffect
    {
        public float DamagePerTick;
        public StatusEffect OnApply()
        {
            return StatusEffect.Empty();
        }

        public int GetRemainingTicks()
        {
            return RemainingTicks;
        }

        public StatusEffect Tick()
        {
            RemainingTicks--;
            // The decrement comes first, so with 120 total ticks damage lands at 100, 50 and 0,
            // giving three hits.
            if (RemainingTicks % 50 == 0)
            {
                return new StatusEffect() {Damage = DamagePerTick};
            }
            return StatusEffect.Empty();
        }

        public StatusEffect OnRemove()
        {
            return StatusEffect.Empty();
        }

        public StatusEffect_Bleed(int totalTicks, float damagePerTick)
        {
            TotalTicks = totalTicks;
            RemainingTicks = TotalTicks;
            DamagePerTick = damagePerTick;
        }
    }
}
