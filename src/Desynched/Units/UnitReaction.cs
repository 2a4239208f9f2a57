namespace Desynched.Units
{
    /// <summary>
    /// How one unit stands to another (UnitsHelper.GetUnitReaction). None: untagged or no rule.
    /// </summary>
    public enum UnitReaction
    {
        None, Friendly, Hostile, Neutral, Allied,
    }
}
