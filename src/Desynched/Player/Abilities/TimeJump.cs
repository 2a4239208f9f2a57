/*
 * Sets how many ticks one time jump asks to rewind, which is also the power a jump requires.
 */
namespace Desynched.Player.Abilities
{
    public static class TimeJump
    {
        public static int TicksJumpedBackPerUse = 150;
    }
}
