namespace Desynched.Time
{
    /// <summary>
    /// Which timeline an object (or the world) is in. The scripts spell both values several ways;
    /// each spelling is the same value.
    /// </summary>
    public enum TimeMode
    {
        Synch = 0, Synched = 0, Sync = 0, SYNCED = 0, Present = 0, Normal = 0,
        Desynch = 1, Desynched = 1, DeSynched = 1, Desync = 1, DESYNC = 1, Past = 1, TimeMachine = 1, TimeJump = 1,
        PauseFrozen = 2,
    }

    /// <summary>
    /// What an object is: the present object itself, its desync copy (the past) or its sync copy.
    /// </summary>
    public enum TimeObjectType
    {
        PresentObject = 0, Present = 0, Past = 0,
        Desync = 1, DesyncCopy = 1, DESYNC = 1,
        Sync = 2, SyncCopy = 2, SYNC = 2, SyncObject = 2,
    }

    /// <summary>
    /// Why a time action's callback runs. Realtime (also Present) is a live hit as it happens; the
    /// default, Server, is a timeline stepping over a recorded action.
    /// </summary>
    public enum TimeActionMode
    {
        Server = 0, Realtime, Present = Realtime, Replay, Clear, Verification,
    }

    /// <summary>
    /// Which objects a time action's callback acts on. The default, Both, is the plain case.
    /// Destructible (a time jump rewinding what was done to the jumping pawn) acts on the present
    /// object, so the pawn gets back what it took after the jump tick.
    /// </summary>
    public enum TimeActionTarget
    {
        Both = 0, Present, Past, PresentObject, Destructible = PresentObject,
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
