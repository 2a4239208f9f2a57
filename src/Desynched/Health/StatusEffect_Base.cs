namespace Desynched.Health
{
    /// <summary>
    /// Base of the ongoing status effects: how many ticks the effect lasts and how many are left.
    /// </summary>
    public abstract class StatusEffect_Base
    {
        public int TotalTicks;
        public int RemainingTicks;
    }
}
