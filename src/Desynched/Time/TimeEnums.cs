namespace Desynched.Time
{
    /// <summary>
    /// Which timeline an object (or the world) is in: the synched present or the desynched past.
    /// </summary>
    public enum TimeMode
    {
        Synch = 0,
        Desynch = 1,
        PauseFrozen = 2,
    }

    /// <summary>
    /// What an object is: the present object itself, its desync copy (the past) or its sync copy.
    /// </summary>
    public enum TimeObjectType
    {
        PresentObject = 0,
        Desync = 1,
        Sync = 2,
    }

    /// <summary>
    /// Why a time action's callback runs. Realtime is a live hit as it happens; the
    /// default, Server, is a timeline stepping over a recorded action.
    /// </summary>
    public enum TimeActionMode
    {
        Server = 0, Realtime, Replay, Clear, Verification,
    }

    /// <summary>
    /// Which objects a time action's callback acts on. The default, Both, is the plain case.
    /// PresentObject (also a time jump rewinding what was done to the jumping pawn) acts on the
    /// present object, so the pawn gets back what it took after the jump tick.
    /// </summary>
    public enum TimeActionTarget
    {
        Both = 0, Present, Past, PresentObject,
    }

    public enum TimeScaleMode
    {
        None = 0, Slow, Resync,
    }

    public enum TimePhysicsObject2DType
    {
        Static, Dynamic,
    }
}
