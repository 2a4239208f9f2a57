/*
 * Keeps two timelines, sync and desync, as server tick counters measured against a reference tick
 * that rises once per fixed step. FixedUpdate adds scaled progress, runs HandleSyncTick or
 * HandleDesyncTick once per whole tick, then adjusts scales by their TimeScaleMode, settles the
 * global TimeMode and publishes time differences to clients. Player jumps and bullet time move a
 * timeline's tick or set its scale mode. Resync speeds a trailing timeline until it meets the
 * reference, and a desync tick that catches the sync tick swaps the timelines. TimeActions are
 * indexed by instigator, target and tick for replay, rewind and undo.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using System;
using Desynched.Units;
using Desynched.Network;

using Desynched.Player;
using Desynched.Cam;

namespace Desynched.Time
{
    /// <summary>
    /// A NetworkBehaviour so tick state is driven on the server, while differences, scales and mode
    /// changes reach clients through a SyncVar, ClientRpcs, a TargetRpc and a command.
    /// </summary>
    public class TimeManager : NetworkBehaviour
    {
        /// <summary>
        /// Every static member reads through this instance, so static accessors dereference null if
        /// used before Awake has run. RegisterTimeObject and UnregisterTimeObject are the only ones
        /// that check for it.
        /// </summary>
        public static TimeManager I;

        // Cached for Inspector overview...
        [SerializeField][Range(0f, 3f)] private float _desyncTimeScale = 1f;
        /// <summary>
        /// The last desync scale that was announced. HandleTimeScaleEvents compares against it so
        /// listeners hear of a change only once.
        /// </summary>
        private float _cachedDesyncTimeScale = 1f;
        /// <summary>
        /// Multiplier on how many sync ticks run per fixed step: 1 is real speed and 0 freezes the
        /// timeline. UpdateTimeScale clamps it to at most TIMESCALE_MAX_SPEED.
        /// </summary>
        [SerializeField][Range(0f, 3f)] private float _syncTimeScale = 1f;
        private float _cachedSyncTimeScale = 1f;

        /// <summary>
        /// Seconds the desync timeline trails the sync timeline. The server writes it through the
        /// desyncTimeDifference property, and Mirror sends it to clients, where the hook raises the
        /// event.
        /// </summary>
        [SyncVar(hook = nameof(Hook_OnTimeDifferenceChanged))]
        private float _desyncTimeDifference;
        /// <summary>
        /// Seconds each player's timeline trails the reference tick. Player 1 is the server's local
        /// player. On clients these are set from the RPC.
        /// </summary>
        private float _player1TimeDifference;
        private float _player2TimeDifference;

        /// <summary>
        /// The pair last sent, so the RPC and event fire only when a difference actually changes.
        /// </summary>
        private float _cachedPlayer1TimeDifference;
        private float _cachedPlayer2TimeDifference;

        /// <summary>
        /// Raised with the player 1 and player 2 differences in seconds, on the server and on each
        /// client.
        /// </summary>
        public static Action<float, float> OnPlayerTimeDiffChanged;
        public static Action<float> OnTimeDifferenceChanged;

        /// <summary>
        /// Per-second rate at which Slow lowers a scale, and a factor in how fast Resync moves it.
        /// At 0.2, Slow takes five seconds to bring a scale from 1 to 0.
        /// </summary>
        public float DesyncSpeed = 0.2f;
        /// <summary>
        /// Scales the ResyncSpeedCurve output. With 2, the resync speed factor runs from 1 to 3 for
        /// curve values 0 to 1.
        /// </summary>
        [SerializeField] private float ResyncSpeedImpact = 2f;

        /// <summary>
        /// Seconds per tick, taken from the physics fixed step in Awake. ticksPerSecond is its
        /// truncated reciprocal, so a 0.02 step gives 50.
        /// </summary>
        public static float tickInterval;
        public static int ticksPerSecond;
        /// <summary>
        /// Scaled seconds gathered toward the next tick. After whole ticks are consumed, the
        /// remainder carries over to the next fixed step.
        /// </summary>
        private float _desyncTickProgress = 0;
        private float _syncTickProgress = 0;

        [SerializeField] private int _desyncTick;
        [SerializeField] private int _syncTick;
        /// <summary>
        /// Counts every server fixed step regardless of scale. It is the present that both
        /// timelines are measured against.
        /// </summary>
        [SerializeField] private int _referenceTick;

        /// <summary>
        /// Global mode. It turns Desynch as soon as the sync tick is ahead of the desync tick, and
        /// returns to Synch once both ticks meet the reference tick.
        /// </summary>
        [SerializeField] private TimeMode _timeMode;

        private const float TIMESCALE_MAX_SPEED = 3f;
        /// <summary>
        /// Lowest target scale for Resync, so a resyncing timeline always aims above real time and
        /// gains ground on the reference.
        /// </summary>
        private const float TIMESCALE_RESYNC_TARGET_MIN = 1.1f;

        /// <summary>
        /// Raised with the timeline whose scale changed. OnLocalPlayerTimeScaleChanged carries the
        /// new scale only when it belongs to the local player's timeline.
        /// </summary>
        public static Action<TimeMode> OnTimeScaleChanged;
        public static Action<float> OnLocalPlayerTimeScaleChanged;
        /// <summary>
        /// Drives each scale once per fixed step. None leaves it alone, Slow lowers it toward 0,
        /// and Resync pushes it toward a target until its tick reaches the reference tick.
        /// </summary>
        private static TimeScaleMode _desyncTimeScaleMode;
        private static TimeScaleMode _syncTimeScaleMode;

        /// <summary>
        /// Both curves are evaluated at t in 0..1. t is 1 when the timeline is at the reference
        /// tick and 0 when it is 250 or more ticks behind.
        /// </summary>
        [SerializeField] private AnimationCurve ResyncTimeScaleTargetCurve;
        [SerializeField] private AnimationCurve ResyncSpeedCurve;

        /// <summary>
        /// Iterated on every tick. Adding or removing objects from inside SyncUpdate, DesyncUpdate
        /// or SetTimeActive would change the HashSet during foreach, which throws.
        /// </summary>
        private HashSet<ITimeObject> _timeObjects = new HashSet<ITimeObject>();
        /// <summary>
        /// Actions keyed by the object that caused them. Used to undo everything one object did and
        /// to find duplicates.
        /// </summary>
        private Dictionary<ITimeObject, List<TimeAction>> _instigatorTimeActionDict = new Dictionary<ITimeObject, List<TimeAction>>();
        /// <summary>
        /// Actions keyed by the object they affect. Used to rewind, replay or erase a single
        /// object's history.
        /// </summary>
        private Dictionary<ITimeObject, List<TimeAction>> _targetReferencesDict = new Dictionary<ITimeObject, List<TimeAction>>();
        /// <summary>
        /// Actions keyed by tick, for replaying or rewinding whole timelines. Each action sits in
        /// its tick list and its instigator list, and also in a target list when it has a target.
        /// </summary>
        private Dictionary<int, List<TimeAction>> _tickToActionDict = new Dictionary<int, List<TimeAction>>();
        /// <summary>
        /// Two actions from one instigator with matching context count as duplicates when their
        /// ticks are at most 3 apart.
        /// </summary>
        private const int TIMEACTION_TICK_TOLERANCE = 3;

        /// <summary>
        /// Lower bound for the target tick of PlayerJumpToPast. Reset to 0 on scene change.
        /// </summary>
        public static int FurthestTimeJumpPossibleTick;

        private void Awake()
        {
            // Ticks mirror physics steps, so the reference tick rises once per FixedUpdate.
            tickInterval = UnityEngine.Time.fixedDeltaTime;
            ticksPerSecond = (int)(1f / tickInterval);
            I = this;
        }
        private void OnEnable()
        {
            // Either side's scene change resets state, so a new scene starts at tick 0 with no
            // leftover objects or actions.
            DesynchedNetworkManager.OnBeforeServerChangeScene += SceneCleanup;
            DesynchedNetworkManager.OnBeforeClientChangeScene += SceneCleanup;
        }
        private void OnDisable()
        {
            DesynchedNetworkManager.OnBeforeServerChangeScene -= SceneCleanup;
            DesynchedNetworkManager.OnBeforeClientChangeScene -= SceneCleanup;
        }

        /// <summary>
        /// Returns ticks, progress, scales, modes, cached differences and all four collections to
        /// their starting values. _player1TimeDifference, _player2TimeDifference and
        /// _desyncTimeDifference are left as they are until the next FixedUpdate recomputes them.
        /// </summary>
        private void SceneCleanup()
        {
            Debug.Log("Resetting TimeManager");
            _referenceTick = 0;
            _desyncTick = 0;
            _syncTick = 0;
            _desyncTickProgress = 0;
            _syncTickProgress = 0;
            _desyncTimeScale = 1f;
            _syncTimeScale = 1f;
            _cachedSyncTimeScale = 1f;
            _cachedDesyncTimeScale = 1f;
            FurthestTimeJumpPossibleTick = 0;
            _timeMode = TimeMode.Synch;
            _desyncTimeScaleMode = TimeScaleMode.None;
            _syncTimeScaleMode = TimeScaleMode.None;
            _cachedPlayer1TimeDifference = 0;
            _cachedPlayer2TimeDifference = 0;
            _timeObjects.Clear();
            _instigatorTimeActionDict.Clear();
            _targetReferencesDict.Clear();
            _tickToActionDict.Clear();
        }

        /// <summary>
        /// ServerCallback keeps clients from running it. The NetworkServer.active check also stops
        /// it while no server is running.
        /// </summary>
        [ServerCallback]
        private void FixedUpdate()
        {
            if (!NetworkServer.active) return;

            // The reference tick advances once per step no matter what either scale is.
            _referenceTick++;

            // Example with tickInterval 0.02: a scale of 2.5 adds 0.05, so two ticks run now and
            // 0.01 carries over. A scale of 0 adds nothing, so no tick runs.
            _syncTickProgress += tickInterval * syncTimeScale;
            _desyncTickProgress += tickInterval * desyncTimeScale;

            // The body runs at least once, but the inner if guards it, so no tick runs when
            // progress is short. Each extra whole interval runs one more tick.
            do
            {
                if (_syncTickProgress >= tickInterval)
                {
                    _syncTickProgress -= tickInterval;
                    _syncTick++;

                    HandleSyncTick();
                }
            } while (_syncTickProgress >= tickInterval);

            // Sync ticks of a step are handled before its desync ticks.
            do
            {
                if (_desyncTickProgress >= tickInterval)
                {
                    _desyncTickProgress -= tickInterval;
                    _desyncTick++;

                    HandleDesyncTick();
                }
            } while (_desyncTickProgress >= tickInterval);

            // Scales change after ticking, so a new scale takes effect on the next step.
            // UpdateTimeMode may then swap the timelines.
            HandleTimeScales();
            UpdateTimeMode();

            // Example at 50 ticks per second: sync at 500 and desync at 400 give 2 seconds. The
            // property ignores changes of 0.01 or less.
            desyncTimeDifference = (_syncTick - _desyncTick) / (1f / tickInterval);

            //time difference between players
            CalcPlayerTimeDifference();
        }

        public static int desyncTick { get { return I._desyncTick; } }
        public static int syncTick { get { return I._syncTick; } }
        public static int referenceTick { get { return I._referenceTick; } }

        /// <summary>
        /// The hook returns early on the server, so the setter raises the event there itself.
        /// Writing the field lets Mirror send the new value to clients.
        /// </summary>
        public float desyncTimeDifference
        {
            get => _desyncTimeDifference;
            set
            {
                if (Math.Abs(_desyncTimeDifference - value) > 0.01f)
                {
                    _desyncTimeDifference = value;

                    OnTimeDifferenceChanged?.Invoke(desyncTimeDifference);
                }
            }
        }

        /// <summary>
        /// For each player, measures how far the timeline its pawn is in trails the reference tick,
        /// in seconds. A missing player or pawn counts as 0. Example: reference 1000 with a
        /// desynched pawn and desync tick 900, at 50 ticks per second, gives 2 seconds.
        /// </summary>
        [Server]
        private void CalcPlayerTimeDifference()
        {

            bool localPlayerMissing = PlayerController.LocalPlayerContr == null || PlayerController.LocalPlayerContr.PawnTimeObject == null;
            bool remotePlayerMissing = PlayerController.RemotePlayerContr == null || PlayerController.RemotePlayerContr.PawnTimeObject == null;

            if (!localPlayerMissing)
            {
                TimeMode p1timeMode = PlayerController.LocalPlayerContr.PawnTimeObject.GetTimeMode();
                float p1diff = _referenceTick - (p1timeMode==TimeMode.Synch ? syncTick : desyncTick);
                _player1TimeDifference = p1diff / ticksPerSecond;
            }
            else
            {
                _player1TimeDifference = 0;
            }

            if (!remotePlayerMissing)
            {
                TimeMode p2timeMode = PlayerController.RemotePlayerContr.PawnTimeObject.GetTimeMode();
                float p2diff = _referenceTick - (p2timeMode == TimeMode.Synch ? syncTick : desyncTick);
                _player2TimeDifference = p2diff / ticksPerSecond;
            }
            else
            {
                _player2TimeDifference = 0;
            }

            // Runs every fixed step. The callee drops pairs that have not changed.
            Server_OnPlayerTimeDiffChange(_player1TimeDifference, _player2TimeDifference);
            
        }

        [Server]
        private void Server_OnPlayerTimeDiffChange(float p1timeDiff, float p2timeDiff)
        {
            // Exact comparison works here because both values come from whole tick gaps divided by
            // the same integer, so equal gaps give equal floats.
            if (p1timeDiff == _cachedPlayer1TimeDifference && p2timeDiff == _cachedPlayer2TimeDifference) return;

            _cachedPlayer1TimeDifference = p1timeDiff;
            _cachedPlayer2TimeDifference = p2timeDiff;

            // The server applies the values locally, then broadcasts them. The RPC handler ignores
            // them on the server, so a host does not apply them twice.
            OnPlayerTimeDiffChange(p1timeDiff, p2timeDiff);
            RPC_OnPlayerTimeDiffChange(p1timeDiff,p2timeDiff);
        }

        [ClientRpc]
        private void RPC_OnPlayerTimeDiffChange(float p1timeDiff, float p2timeDiff)
        {
            // A host is both server and client and has already applied these values.
            if (this.isServer) return;
            OnPlayerTimeDiffChange(p1timeDiff, p2timeDiff);
            
        }

        /// <summary>
        /// Shared by server and client, so both store the values and raise the same event.
        /// </summary>
        private void OnPlayerTimeDiffChange(float p1timeDiff, float p2timeDiff)
        {
            _player1TimeDifference = p1timeDiff;
            _player2TimeDifference = p2timeDiff;

            OnPlayerTimeDiffChanged?.Invoke(p1timeDiff, p2timeDiff);
        }


        /// <summary>
        /// Client side of the SyncVar, run when a new value arrives.
        /// </summary>
        void Hook_OnTimeDifferenceChanged(float oldDiff, float newDiff)
        {
            if (this.isServer) return;
            OnTimeDifferenceChanged?.Invoke(newDiff);
        }

        /// <summary>
        /// Frame time scaled by a timeline's speed, for per-frame work inside that timeline. It is
        /// 0 while the timeline is frozen.
        /// </summary>
        public static float syncDeltaTime
        {
            get { return UnityEngine.Time.deltaTime * syncTimeScale; }
        }
        public static float desyncDeltaTime
        {
            get { return UnityEngine.Time.deltaTime * desyncTimeScale; }
        }
        public static TimeMode TimeMode
        {
            get { return I._timeMode; }
        }

        /// <summary>
        /// Runs one sync tick. Sync copies are turned off when they have no state at this tick, or
        /// when their present object with the same copy id is itself in synched time. Otherwise
        /// they are turned on and updated. Non-copies update only when they are synched and not
        /// desync copies.
        /// </summary>
        private void HandleSyncTick()
        {
            foreach (var tObj in I._timeObjects)
            {
                if (tObj.GetIsSyncCopy())
                {
                    //of er is GEEN object aanwezig in de timeline, maar de object is wel present, dan is het ofwel tijd voor de object om te poofen
                    if(!tObj.HasTickAndTimeState(syncTick) ||
                        tObj.GetCopyId() == tObj.GetPresentObject().GetCopyId() && tObj.GetPresentObject().GetTimeMode() == TimeMode.Synch) 
                    {
                        // Already inactive copies are skipped without another SetTimeActive call.
                        if (!tObj.GetIsActive()) continue;
                        tObj.SetTimeActive(false);
                        continue;
                    }else if (!tObj.GetIsActive())
                    {
                        tObj.SetTimeActive(true);
                    }
                    
                }
                //if synched copy OF desynched present OF in future
                else if (tObj.GetIsDesyncCopy() || tObj.GetTimeMode() != TimeMode.Synch) continue;

                // CurrentTick is set before SyncUpdate, so the update sees the new tick.
                tObj.CurrentTick = syncTick;
                // One tick is one tickInterval of its timeline: the scale already sets how many
                // ticks run, so the step is not scaled again (as TimePhysics steps ticks too).
                tObj.SyncUpdate(syncTick, tickInterval);
            }
        }
        /// <summary>
        /// Runs one desync tick in three parts. Desync copies are shown and updated when they have
        /// state at this tick and hidden when they do not. Then actions stored at this tick are
        /// replayed in desync mode. Then each player pawn that is in desync is updated directly.
        /// </summary>
        private void HandleDesyncTick()
        {

            foreach (var tObj in I._timeObjects)
            {
                if (tObj.GetIsDesyncCopy())
                {
                    if (tObj.HasTickAndTimeState(desyncTick))
                    {
                        if (!tObj.GetIsActive()) tObj.SetTimeActive(true);
                        tObj.CurrentTick = desyncTick;
                        tObj.DesyncUpdate(desyncTick);
                    }
                    else if(tObj.GetIsActive()) tObj.SetTimeActive(false);
                }
            }

            //replay time actions
            TimeActionArgs args = new TimeActionArgs { TimeMode = TimeMode.Desynch };
            // Only actions stored at exactly this tick replay. A tick that is skipped over by a
            // jump replays nothing.
            if (_tickToActionDict.TryGetValue(desyncTick, out List<TimeAction> actions))
            {
                foreach (var action in actions)
                {
                    action.OnReplay?.Invoke(args);
                }
            }

            // Player existence is checked before the pawn's time object is read.
            if (PlayerController.LocalPlayerExists && PlayerController.LocalPlayerContr.PawnTimeObject.GetTimeMode() == TimeMode.Desynch)
            {
                PlayerController.LocalPlayerContr.PawnTimeObject.CurrentTick = desyncTick;
                PlayerController.LocalPlayerContr.PawnTimeObject.DesyncUpdate(desyncTick);
            }

            if (PlayerController.RemotePlayerExists && PlayerController.RemotePlayerContr.PawnTimeObject.GetTimeMode() == TimeMode.Desynch)
            {
                PlayerController.RemotePlayerContr.PawnTimeObject.CurrentTick = desyncTick;
                PlayerController.RemotePlayerContr.PawnTimeObject.DesyncUpdate(desyncTick);
            }
        }

        /// <summary>
        /// Callable on both sides. The server applies the tick directly. A client sends a command
        /// instead, and the server checks the tick against 0..syncTick.
        /// </summary>
        public static void SetDesyncTick(int newTick)
        {
            if (I.isServer) ServerSetDesyncTick(newTick);
            else I._CmdSetDesyncTick(newTick);
        }

        [Command(requiresAuthority = false)]
        void _CmdSetDesyncTick(int newTick)
        {
            // Out-of-range client values are dropped silently, so they never reach the
            // forward-travel exception below.
            if (newTick < 0 || newTick > _syncTick) return;
            ServerSetDesyncTick(newTick);
        }

        /// <summary>
        /// Sets the timepoint where time diverts from reality.
        /// Setting desyncTick ahead of syncTick is not supported and throws an exception.
        /// Be in synched time before invoking.
        /// </summary>
        static void ServerSetDesyncTick(int newTick, bool updateTimeMode = true)
        {
            // The old tick decides whether actions between the two ticks need rewinding.
            int oldTick = I._desyncTick;

            I._desyncTick = newTick;

            if (newTick > I._syncTick)
            {
                throw new Exception("travelling forward in time not yet supported");
            }

            // SwapTimeLines passes false so the mode is settled only after both ticks have moved.
            if (updateTimeMode) I.UpdateTimeMode();

            // Moving back rewinds every action from oldTick down to newTick, both inclusive,
            // newest tick first. Moving forward rewinds nothing here.
            if (newTick < oldTick)
            {
                Debug.Log($"Desync timeline travelling back from tick {oldTick} to {newTick}");

                //rewind time actions
                RewindAllTimeActions(oldTick, newTick, new TimeActionArgs { TimeMode = TimeMode.Desynch });
            }

            // Runs the desync tick at its new value right away, so copies and players reflect it
            // before the next step. This also replays actions stored at newTick.
            I.HandleDesyncTick();

        }

        //For jumping time back from the 'present'
        private static void ServerSetSyncTick(int newTick, bool updateTimeMode = true)
        {
            // Moves the sync timeline to newTick and rewinds the actions in between. Going below
            // the desync tick swaps the timelines. Example: sync 500, desync 400, newTick 300.
            // Sync drops to 300, then the swap leaves sync at 400 and desync at 300, so the old
            // desync timeline becomes the present.
            int oldTick = I._syncTick;

            TimeActionArgs args = new TimeActionArgs { TimeMode = TimeMode.Synch };
            if (newTick < I._desyncTick)
            {
                I._syncTick = newTick;

                RewindAllTimeActions(oldTick, newTick, args);
                I.SwapTimeLines();
            }
            else
            {
                I._syncTick = newTick;

                // When newTick is above oldTick the downward loop in RewindAllTimeActions runs no
                // tick, so nothing is rewound.
                RewindAllTimeActions(oldTick, newTick, args);
            }


            // Callers that settle the mode themselves, such as SwapTimeLines and PlayerJumpToPast,
            // pass false.
            if (updateTimeMode) I.UpdateTimeMode();

            //make time objects present again
            foreach (ITimeObject tObj in I._timeObjects)
            {
                // Restores every non-player object that is not a desync copy to the new sync tick,
                // and hides those that have no state there.
                if (!tObj.GetIsDesyncCopy() && !tObj.GetIsPlayer())
                {
                    if (tObj.HasTickAndTimeState(syncTick))
                    {
                        if (!tObj.GetIsActive()) tObj.SetTimeActive(true);
                        tObj.SetSyncObjectStateToTick(syncTick);
                    }
                    else if (tObj.GetIsActive())
                    {
                        tObj.SetTimeActive(false);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Settles the global mode from the three ticks. Sync ahead of desync means Desynch. With
        /// no scale mode active, all three ticks must match, which returns to Synch; any other case
        /// throws. If both ticks meet the reference while a scale is above 1, catching up is done:
        /// scales and modes reset and bullet time ends. Otherwise a desync tick that reaches the
        /// sync tick swaps the timelines.
        /// </summary>
        [Server]
        private void UpdateTimeMode()
        {
            //We just normalized or time traveled desync
            if (_syncTick > _desyncTick)
            {
                // Already desynched, so there is nothing to announce.
                if (TimeMode == TimeMode.Desynch) return;

                Debug.Log("Local behind Present, time is now desynched.");

                _timeMode = TimeMode.Desynch;
                OnTimeStateChanged();
                return;
            }
            else if (_desyncTimeScaleMode == TimeScaleMode.None && _syncTimeScaleMode == TimeScaleMode.None)
            {
                if (_syncTick == _desyncTick && _syncTick == _referenceTick)
                {
                    if (TimeMode != TimeMode.Synch)
                    {
                        Debug.Log("Time is back to normal.");
                        SetTimeModeToSynched();
                        return;
                    }
                    return;
                }
                else if (_desyncTick > _syncTick)
                {
                    TimeMode p1Timemode = PlayerController.LocalPlayerContr.PawnTimeObject.GetTimeMode();
                    TimeMode p2timeMode = PlayerController.RemotePlayerContr.PawnTimeObject.GetTimeMode();

                    throw new Exception($"DesyncTick ahead of SyncTick, yet TimeScaleModes are both none. DesyncScale: {_desyncTimeScale} SyncScale: {_syncTimeScale}, {p1Timemode}, {p2timeMode}");
                }

                throw new Exception($"Unexpected scenario dT {_desyncTick} sT {_syncTick}, rt: {_referenceTick}");
            }
            else if (_syncTick == _desyncTick && _syncTick == _referenceTick && (_desyncTimeScale > 1 || _syncTimeScale > 1))
            {
                // Both modes and scales are reset here, because a scale above 1 would otherwise
                // carry the timeline past the reference tick on the next step.
                _desyncTimeScaleMode = TimeScaleMode.None;
                _syncTimeScaleMode = TimeScaleMode.None;
                _desyncTimeScale = 1f;
                _syncTimeScale = 1f;
                _desyncTickProgress = 0f; //to prevent adding more progress on the first frame
                _syncTickProgress = 0f;

                //stop bullettime
                if (PlayerController.LocalPlayerExists && PlayerController.LocalPlayerContr.BulletTimeEnabled) PlayerController.LocalPlayerContr.ServerBulletTime(false);
                if (PlayerController.RemotePlayerExists && PlayerController.RemotePlayerContr.BulletTimeEnabled) PlayerController.RemotePlayerContr.ServerBulletTime(false);


                Debug.Log("Reached reference tick while bullet timing, disable and reset timescales");

                // Bullet time may end with the mode already synched, so the switch and its
                // notifications happen only when needed.
                if (_timeMode != TimeMode.Synch) SetTimeModeToSynched();

                return;
            }

            if (_desyncTick >= _syncTick)
            {
                // Example: both at tick 600, with desync at 0.5 and sync at 1. There is no swap,
                // because sync pulls ahead on the next step and the first branch takes over.
                if (_desyncTick == _syncTick && _desyncTimeScale < _syncTimeScale) return;

                //swap timelines if desynctick overtakes
                SwapTimeLines();
                return;
            }

            throw new Exception("DEBUG: No swap Exception");
        }

        /// <summary>
        /// Ends desync globally. Each player whose pawn is still desynched goes through
        /// ServerChangeDesync before time objects hear the new mode.
        /// </summary>
        private void SetTimeModeToSynched()
        {
            _timeMode = TimeMode.Synch;

            foreach (PlayerController playercontr in new PlayerController[2]
                { PlayerController.LocalPlayerContr, PlayerController.RemotePlayerContr, })
            {
                
                // Either controller may be missing and is then skipped.
                if (playercontr == null) continue;

                //Player reverse traveling
                if (playercontr.Pawn.GetTimeMode() == TimeMode.Desynch)
                {
                    playercontr.ServerChangeDesync();
                }
            }
            OnTimeStateChanged();
        }


        /// <summary>
        /// Exchanges the roles of the two timelines once the desync tick has caught up. Scales,
        /// progress and scale modes swap as pairs, so the running timeline keeps its speed under
        /// its new name. The ticks are exchanged through the setters, which rewind actions and
        /// refresh objects. Example: desync 610 and sync 600 become sync 610 and desync 600.
        /// </summary>
        [Server]
        private void SwapTimeLines(bool updateTimeMode = false)
        {
            // The tick exchange below needs desync at or ahead of sync, or the desync setter would
            // be asked to move forward.
            if (syncTick > desyncTick) throw new Exception("tried to swap timelines when synctick was already ahead");

            //----swapping sync and desync timescales----
            float first = _syncTimeScale;
            float second = _desyncTimeScale;
            _desyncTimeScale = first;
            _syncTimeScale = second;

            //progress
            second = _syncTickProgress;
            first = _desyncTickProgress;
            _desyncTickProgress = second;
            _syncTickProgress = first;

            var syncMode = _syncTimeScaleMode;
            var desyncMode = _desyncTimeScaleMode;
            _desyncTimeScaleMode = syncMode;
            _syncTimeScaleMode = desyncMode;

            int tempTick = _desyncTick;
            // Desync is set first. Its tick then sits below or at sync, so the sync setter takes
            // its plain branch and does not swap again.
            ServerSetDesyncTick(_syncTick, updateTimeMode);
            ServerSetSyncTick(tempTick, updateTimeMode);

            // Each player goes through ServerChangeDesync, since the timeline it was in now
            // carries the other name.
            PlayerController.LocalPlayerContr.ServerChangeDesync();
            if (PlayerController.RemotePlayerContr != null) PlayerController.RemotePlayerContr.ServerChangeDesync();

            // Applies one more scale step and tells listeners and clients about the swapped
            // scales.
            HandleTimeScales();

            Debug.Log("Timelines swapped!");
        }

        /// <summary>
        /// Notifies every registered object of the new global mode, except desync copies, which do
        /// not receive it.
        /// </summary>
        private void OnTimeStateChanged()
        {
            foreach (ITimeObject tObj in I._timeObjects)
            {
                if (!tObj.GetIsDesyncCopy())
                {
                    tObj.OnGlobalTimeModeChanged(_timeMode);
                }
            }
        }


        public static float desyncTimeScale { get { return I._desyncTimeScale; } }
        public static float syncTimeScale { get { return I._syncTimeScale; } }

        /// <summary>
        /// Falls back to Synch when there is no local player or pawn, so UI and visibility default
        /// to the present.
        /// </summary>
        TimeMode GetLocalPlayerTimeMode()
        {
            var player = PlayerController.LocalPlayerContr;
            if (player != null && player.PawnTimeObject != null) return player.PawnTimeObject.GetTimeMode();
            return TimeMode.Synch;
        }

        /// <summary>
        /// Announces scale changes per timeline and, on the server, sends both scales to clients. A
        /// change counts when it exceeds 0.01, or when the scale lands exactly on 0, 1 or 3.
        /// Example: cached 0.995 moving to 1 differs by only 0.005, but it is reported because it
        /// hits 1.
        /// </summary>
        private void HandleTimeScaleEvents()
        {
            bool timeScaleChanged = false;
            var localPlayerTimeMode = GetLocalPlayerTimeMode();

            if(Math.Abs(_desyncTimeScale - _cachedDesyncTimeScale) > 0.01f || (_desyncTimeScale != _cachedDesyncTimeScale && (_desyncTimeScale == 0 || _desyncTimeScale == 1 || _desyncTimeScale == 3)))
            {
                OnTimeScaleChanged?.Invoke(TimeMode.Desynch);

                // The local-player event only carries the scale of the timeline the local player
                // is in.
                if (localPlayerTimeMode == TimeMode.Desynch)
                {
                    OnLocalPlayerTimeScaleChanged?.Invoke(_desyncTimeScale);
                }

                _cachedDesyncTimeScale = _desyncTimeScale;
                timeScaleChanged = true;
            }
            if (Math.Abs(_syncTimeScale - _cachedSyncTimeScale) > 0.01f || (_syncTimeScale != _cachedSyncTimeScale && (_syncTimeScale == 0 || _syncTimeScale == 1 || _syncTimeScale == 3)))
            {
                OnTimeScaleChanged?.Invoke(TimeMode.Synch);

                if (localPlayerTimeMode == TimeMode.Synch)
                {
                    OnLocalPlayerTimeScaleChanged?.Invoke(_syncTimeScale);
                }

                _cachedSyncTimeScale = _syncTimeScale;
                timeScaleChanged = true;
            }

            // Clients also run this method from the RPC, so the isServer check keeps them from
            // sending it on.
            if (this.isServer && timeScaleChanged && NetworkServer.active)
            {
                RPC_UpdateTimeScales(_desyncTimeScale, _syncTimeScale);
            }


        }

        /// <summary>
        /// Clients copy the server's scales and run the same change detection, so their cached
        /// values and events follow the server.
        /// </summary>
        [ClientRpc(includeOwner =false)]
        private void RPC_UpdateTimeScales(float desyncTimeScale, float syncTimeScale)
        {
            // A host already holds these scales and has raised the events.
            if (this.isServer) return;

            _desyncTimeScale = desyncTimeScale;
            _syncTimeScale = syncTimeScale;

            HandleTimeScaleEvents();
        }



        /// <summary>
        /// Steps the desync scale, then the sync scale, each by its own mode, then reports any
        /// changes.
        /// </summary>
        private static void HandleTimeScales()
        {
            UpdateTimeScale(ref _desyncTimeScaleMode, in I._desyncTick, ref I._desyncTimeScale);

            UpdateTimeScale(ref _syncTimeScaleMode, in I._syncTick, ref I._syncTimeScale);

            I.HandleTimeScaleEvents();
        }



        /// <summary>
        /// Adjusts one scale per fixed step by its mode, using Time.deltaTime, which is the fixed
        /// step inside FixedUpdate. Slow lowers it linearly toward 0: at 0.02 and 0.2 that is 0.004
        /// per step, so 1 reaches 0 after 250 steps.
        /// </summary>
        private static void UpdateTimeScale(ref TimeScaleMode timeScaleMode, in int timeTick, ref float timeScale)
        {
            if (timeScaleMode == TimeScaleMode.None) return;

            if (timeScaleMode == TimeScaleMode.Slow)
            {
                float diff = UnityEngine.Time.deltaTime * I.DesyncSpeed;
                timeScale = Mathf.Clamp(timeScale - diff, 0f,TIMESCALE_MAX_SPEED);
            }
            else if (timeScaleMode == TimeScaleMode.Resync)
            {
                if (timeTick == referenceTick) //Bandaid, to make sure the player does not move at the wrong timescale after resyncing (being kind of 'off').
                {
                    // Reaching the reference ends Resync at real speed, so from here the tick
                    // keeps pace with the reference.
                    timeScale = 1;
                    timeScaleMode = TimeScaleMode.None;
                    return;
                }

                // Ticks still to catch up. Example: 100 behind gives t = 1 - 100/250 = 0.6, and
                // 250 or more gives t = 0.
                int diff = referenceTick - timeTick;
                
                //Take the diff, divide it by 250, get the complement. The complement indicates how urgent we have to catch up, and
                //thus how extreme the timescale curves are allowed to be to help us catch up
                //f.eks. lower diff, higher t
                float t = Mathf.Clamp(1f - (diff / 250f), 0f, 1f);

                //Timescale target: at t = 0 (far desynch, high diff), the target-timescale will be lower than at t=1 (close diff)
                float timeScaleTarget = TIMESCALE_RESYNC_TARGET_MIN + I.ResyncTimeScaleTargetCurve.Evaluate(t) * (TIMESCALE_MAX_SPEED - TIMESCALE_RESYNC_TARGET_MIN);
                
                //Same principle: at t = 0, the 'speed' at which we move to the targetTimeScale will be slower than at t = 1.
                float resyncSpeed = 1 + I.ResyncSpeedCurve.Evaluate(t) * I.ResyncSpeedImpact;

                // The step is proportional to the gap between target and scale, so the scale eases
                // toward the target and falls if it is above it. Example from scale 0 with target
                // 2 and resync speed 2: 0.02 * 0.2 * 2 * 2 = 0.016.
                float intensity = timeScaleTarget - timeScale;
                float step = UnityEngine.Time.deltaTime * I.DesyncSpeed * resyncSpeed * intensity;
                // At most diff + 1 ticks in the next step, so the timeline lands on the reference
                // tick instead of stepping past it.
                timeScale = Mathf.Clamp(timeScale + step, 0f, Mathf.Min(TIMESCALE_MAX_SPEED, diff + 1));
            }
        }

        /// <summary>
        /// Without an instance the object is not tracked and only a warning is logged. Adding the
        /// same object twice keeps one entry.
        /// </summary>
        public static void RegisterTimeObject(ITimeObject timeObject)
        {
            if (!I)
            {
                Debug.LogWarning("No timeManager instance.");
                return;
            }

            I._timeObjects.Add(timeObject);
        }

        public static void UnregisterTimeObject(ITimeObject timeObject)
        {
            if (!I)
            {
                Debug.LogWarning("No timeManager instance.");
                return;
            }

            // Actions this object started are also removed from the per-tick and target indexes. A
            // tick's list is dropped once it is empty, so lookups find nothing there.
            I._timeObjects.Remove(timeObject);

            // Removing the instigator entry last lets the loop use the list it is walking.
            if (I._instigatorTimeActionDict.TryGetValue(timeObject, out List<TimeAction> timeActions))
            {
                foreach (TimeAction action in timeActions)
                {
                    I._tickToActionDict[action.Tick].Remove(action);
                    if (action.Target != null) I._targetReferencesDict[action.Target].Remove(action);

                    if (I._tickToActionDict[action.Tick].Count == 0) I._tickToActionDict.Remove(action.Tick);
                }

                I._instigatorTimeActionDict.Remove(timeObject);
            }
        }

        /// <summary>
        /// Client-side refresh of every object's visibility and layer for the local player's
        /// current timeline.
        /// </summary>
        [Client]
        public static void UpdateAllTimeObjectStates() => I._UpdateAllTimeObjectStates();

        //Synch all objects to look as they would for current player
        [Client]
        void _UpdateAllTimeObjectStates()
        {
            foreach (var timeObject in _timeObjects)
            {
                _UpdateTimeObjectState(timeObject);
            }
        }

        //Synch a given object to be visually correct for the current player
        public static void UpdateTimeObjectState(ITimeObject tObj) => I._UpdateTimeObjectState(tObj);

        //Sets object visible/invisible and updates layer
        [Client]
        void _UpdateTimeObjectState(ITimeObject tObj)
        {
            // Picks a layer and visibility for one object from the local player's mode. Player
            // pawns use the player layers; other objects use the projectile or plain synched and
            // desynched layers chosen by their own mode.
            TimeMode localTimeMode = GetLocalPlayerTimeMode();
            int synchLayer = tObj.GetIsProjectile() ? LayerMask.NameToLayer("SynchedProjectile") : LayerMask.NameToLayer("Synched");

            int desynchLayer = tObj.GetIsProjectile() ? LayerMask.NameToLayer("DesynchedProjectile") : LayerMask.NameToLayer("Desynched");

            int layer = -1;

            //Player has specific layer
            var playerPawn = tObj as PlayerPawn;
            if (playerPawn != null && playerPawn.GetIsPlayer())
            {
                synchLayer = LayerMask.NameToLayer("Player_Synched");
                desynchLayer = LayerMask.NameToLayer("Player_Desynched");

                layer = tObj.GetTimeMode() == TimeMode.Synch ? synchLayer : desynchLayer;

                // For the local player's own pawn, the live pawn is always shown. Its copies are
                // shown only when they belong to the timeline the player sees, and they go on the
                // desynched player layer.
                if (playerPawn.IsControlledByLocalPlayer)
                {
                    if (playerPawn.GetIsPresentObject())
                    {
                        playerPawn.ChangeVisuals(true);
                        return;
                    }
                    // Traced: synched view shows sync copies and hides desync copies. Desynched
                    // view shows desync copies and hides sync copies.
                    bool visible = localTimeMode == TimeMode.Desynch && playerPawn.GetIsDesyncCopy() || (localTimeMode == TimeMode.Synch) == playerPawn.GetIsSyncCopy();

                    tObj.SetClientVisible(visible); //regardless of having a collider, we disable the object

                    playerPawn.ChangeVisuals(visible);

                    ((MonoBehaviour)tObj).gameObject.layer = desynchLayer;
                    tObj.OnLayerChanged?.Invoke(desynchLayer);
                }
                else
                {
                    
                    // The other player's live pawn stays enabled on its mode's layer. Its visuals
                    // show only when it is in the same mode as the local player.
                    if (playerPawn.GetIsPresentObject())
                    {
                        ((MonoBehaviour)tObj).gameObject.layer = layer;
                        playerPawn.OnLayerChanged?.Invoke(layer);
                        playerPawn.SetClientVisible(true);

                        bool visible = localTimeMode == TimeMode.Desynch && playerPawn.GetTimeMode() == TimeMode.Desynch ||
                            localTimeMode == TimeMode.Synch && playerPawn.GetTimeMode() == TimeMode.Synch;

                        playerPawn.ChangeVisuals(visible);
                        return;
                    }

                    // The other player's copies follow the same rule as the local player's copies,
                    // but go on the layer of the pawn's own mode.
                    bool copyVisible = localTimeMode == TimeMode.Desynch && playerPawn.GetIsDesyncCopy() || (localTimeMode == TimeMode.Synch) == playerPawn.GetIsSyncCopy();

                    tObj.SetClientVisible(copyVisible); //regardless of having a collider, we disable the object
                    ((MonoBehaviour)tObj).gameObject.layer = layer;
                    tObj.OnLayerChanged?.Invoke(layer);

                    playerPawn.ChangeVisuals(copyVisible);

                }
            }
            else
            {
                // Other objects stay enabled while they are present objects, even when their
                // visuals are hidden for this view.
                TimeMode timeMode = tObj.GetTimeMode();
                bool visible = localTimeMode == TimeMode.Desynch && tObj.GetTimeMode() == TimeMode.Desynch ||
                               localTimeMode == TimeMode.Synch && tObj.GetTimeMode() == TimeMode.Synch;

                layer = timeMode == TimeMode.Synch ? synchLayer : desynchLayer;
                ((MonoBehaviour)tObj).gameObject.layer = layer;
                tObj.OnLayerChanged?.Invoke(layer);

                //Other objects don't have extra check with interpolate
                tObj.SetClientVisible(visible || tObj.GetIsPresentObject()); //regardless of having a collider, we disable the object

                tObj.ChangeVisuals(visible);
            }
        }

        //execute server-sided timetravel here, after the local player changes timemode
        [Server]
        public static void PlayerTimeModeChange(NetworkConnection conn, bool isServer, TimeMode timeMode)
        {
            // isServer tells whether the request came from the host's own player. A remote
            // player's pawn mode is set here and recorded as P2, and the host's player is recorded
            // as P1. The host then applies the change locally; a remote client is told through a
            // TargetRpc on its connection.
            if (!isServer)
            {
                PlayerController.RemotePlayerContr.Pawn.SetTimeMode(timeMode);
                PlayerController.P2TimeMode = timeMode;
            }
            else
            {
                PlayerController.P1TimeMode = timeMode;
            }

            if (isServer)
            {
                I._LocalChangeTimeMode(timeMode);
                return;
            }

            //------execute on the context of local player once uptodate------
            I._RPCPlayerTimeModeChange(conn, timeMode);
        }

        /// <summary>
        /// Runs only on the client that owns conn.
        /// </summary>
        [TargetRpc]
        void _RPCPlayerTimeModeChange(NetworkConnection conn, TimeMode timeMode)
        {
            _LocalChangeTimeMode(timeMode);
        }

        /// <summary>
        /// Applies a mode change on the machine of the player it belongs to. Sets the pawn's mode
        /// and player layer, records P1 or P2 by the pawn, then updates UI, screen rendering and
        /// every object's visibility for the new view.
        /// </summary>
        void _LocalChangeTimeMode(TimeMode timeMode)
        {
            if (PlayerController.LocalPlayerExists)
            {
                var pawn = PlayerController.LocalPlayerContr.Pawn;
                PlayerController.LocalPlayerContr.Pawn.SetTimeMode(timeMode);

                int layer = LayerMask.NameToLayer(timeMode == TimeMode.Synch ? "Player_Synched" : "Player_Desynched");
                pawn.gameObject.layer = layer;
                pawn.OnLayerChanged?.Invoke(layer);

                if (((PlayerPawn)pawn).IsPlayer1) PlayerController.P1TimeMode = timeMode;
                else PlayerController.P2TimeMode = timeMode;
            }
            
            PlayerUI.I.ChangeTimeMode(timeMode);
            ScreenRender.UpdateTimeMode(timeMode, false);

            _UpdateAllTimeObjectStates();
        }

        /// <summary>
        /// Moves the requesting player's timeline back by up to ticks and returns how far it went.
        /// The target is clamped to no earlier than the pawn's first stored tick and
        /// FurthestTimeJumpPossibleTick. Example: desync 900, ticks 300, first stored 700 jumps to
        /// 700 with a gap of 200. The timeline is then frozen at scale 0: bullet time keeps it
        /// there, since Slow cannot go lower, and Resync raises it.
        /// </summary>
        [Server]
        public static int PlayerJumpToPast(NetworkConnection conn, bool isServer, int ticks)
        {
            int jumpTick = -1;
            int desync = -1;
            int gap = -1;

            PlayerController player = isServer ? PlayerController.LocalPlayerContr : PlayerController.RemotePlayerContr;

            var timeObject = (PlayerPawn)player.Pawn;
            var firstStoredTick = timeObject.tpoRefData.firstStoredTick;


            //desynchtime skip
            if (I._timeMode == TimeMode.Synch || timeObject.GetTimeMode() == TimeMode.Desynch)
            {
                desync = desyncTick;
                jumpTick = desyncTick - ticks;
                jumpTick = Mathf.Max(jumpTick, firstStoredTick, FurthestTimeJumpPossibleTick);

                gap = desync - jumpTick;

                timeObject.TimeJumpBack(jumpTick);
                ServerSetDesyncTick(jumpTick);
                // Rewinds only actions that target this pawn, between the old tick and the jump
                // tick.
                RewindTimeActions(timeObject, desync, jumpTick, new TimeActionArgs { TimeActionTarget = TimeActionTarget.PresentObject });

                //autonatically go to desynched timemode when time slipping while in synchtimemode
                if (timeObject.GetTimeMode() != TimeMode.Desynch) PlayerTimeModeChange(conn, isServer, TimeMode.Desynch);

                _desyncTimeScaleMode = player.BulletTimeEnabled ? TimeScaleMode.Slow : TimeScaleMode.Resync;
                I._desyncTimeScale = 0; //time-travel
            }
            else
            {
                desync = syncTick;
                jumpTick = syncTick - ticks;
                jumpTick = Mathf.Max(jumpTick, firstStoredTick, FurthestTimeJumpPossibleTick);

                gap = desync - jumpTick;

                timeObject.TimeJumpBack(jumpTick);
                // Mode settling is left to the next fixed step. A jump below the desync tick still
                // swaps the timelines inside the setter.
                ServerSetSyncTick(jumpTick, false);
                RewindTimeActions(timeObject, desync, jumpTick, new TimeActionArgs { TimeActionTarget = TimeActionTarget.PresentObject });

                // A jump behind desync swaps the timelines and so moves the player into desync: the
                // timeline that starts again from 0 is the one the player is in.
                if (timeObject.GetTimeMode() == TimeMode.Desynch)
                {
                    _desyncTimeScaleMode = player.BulletTimeEnabled ? TimeScaleMode.Slow : TimeScaleMode.Resync;
                    I._desyncTimeScale = 0;
                }
                else
                {
                    _syncTimeScaleMode = player.BulletTimeEnabled ? TimeScaleMode.Slow : TimeScaleMode.Resync;
                    I._syncTimeScale = 0;
                }
            }
            Debug.Log($"jumped {gap} ticks back to past from {desync} to {jumpTick}");

            return gap;
        }

        /// <summary>
        /// Enabling sets Slow on the player's timeline. From global synched time it slows the
        /// desync timeline and moves the player there, leaving the sync scale alone. Disabling
        /// clears both modes in synched time. In desynched time it switches the player's timeline
        /// to Resync, so it catches back up.
        /// </summary>
        [Server]
        public static void PlayerBulletTime(NetworkConnection conn, bool isServer, bool enable)
        {
            TimeMode playerTimeMode = (isServer ? PlayerController.LocalPlayerContr : PlayerController.RemotePlayerContr).PawnTimeObject.GetTimeMode();

            if (enable)
            {
                if (I._timeMode == TimeMode.Synch)
                {

                    _desyncTimeScaleMode = TimeScaleMode.Slow;

                    if (playerTimeMode != TimeMode.Desynch) PlayerTimeModeChange(conn, isServer, TimeMode.Desynch);

                    return;
                }
                else
                {
                    if (playerTimeMode == TimeMode.Desynch)
                        _desyncTimeScaleMode = TimeScaleMode.Slow;
                    else
                        _syncTimeScaleMode = TimeScaleMode.Slow;
                }

            }
            else
            {

                if (I._timeMode == TimeMode.Synch)
                {
                    _syncTimeScaleMode = TimeScaleMode.None;
                    _desyncTimeScaleMode = TimeScaleMode.None;
                }
                else
                {
                    if (playerTimeMode == TimeMode.Desynch)
                        _desyncTimeScaleMode = TimeScaleMode.Resync;
                    else
                        _syncTimeScaleMode = TimeScaleMode.Resync;
                }

            }
        }

        #region TimeActions
        /// <summary>
        /// Adds an action to all three indexes unless a near-duplicate exists, and returns whether
        /// it was added. alwaysRegister skips the duplicate check.
        /// </summary>
        [Server]
        public static bool TryRegisterTimeAction(ITimeObject tObj, TimeAction timeAction, bool alwaysRegister = false) => I._TryRegisterTimeAction(tObj, timeAction, alwaysRegister);

        bool _TryRegisterTimeAction(ITimeObject tObj, TimeAction timeAction, bool alwaysRegister)
        {
            if (!alwaysRegister && !_CanRegisterTimeAction(tObj, timeAction)) return false;

            if (!_instigatorTimeActionDict.ContainsKey(tObj)) _instigatorTimeActionDict.Add(tObj, new List<TimeAction>());
            _instigatorTimeActionDict[tObj].AddSorted(timeAction);

            if (!_tickToActionDict.ContainsKey(timeAction.Tick)) _tickToActionDict[timeAction.Tick] = new List<TimeAction>();
            _tickToActionDict[timeAction.Tick].AddSorted(timeAction);

            if (timeAction.Target != null)
            {
                if (!_targetReferencesDict.ContainsKey(timeAction.Target)) _targetReferencesDict.Add(timeAction.Target, new List<TimeAction>());
                _targetReferencesDict[timeAction.Target].AddSorted(timeAction);
            }
            return true;
        }


        [Server]
        public static bool CanRegisterTimeAction(ITimeObject tObj, TimeAction timeAction) => I._CanRegisterTimeAction(tObj, timeAction);

        /// <summary>
        /// Rejects an action when the same instigator already has one within 3 ticks with an equal
        /// context; two null contexts count as equal. Example: an action at tick 100 blocks a match
        /// at 97 to 103, but not one at 104.
        /// </summary>
        bool _CanRegisterTimeAction(ITimeObject tObj, TimeAction timeAction)
        {
            if (_instigatorTimeActionDict.TryGetValue(tObj, out List<TimeAction> timeActions))
            {
                foreach (var instigatorTimeAction in timeActions)
                {
                    bool withinTickTolerance = Mathf.Abs(instigatorTimeAction.Tick- timeAction.Tick) <= TIMEACTION_TICK_TOLERANCE;
                    bool contextMatches = (instigatorTimeAction.Context != null && instigatorTimeAction.Context.Equals(timeAction.Context))
                        || (instigatorTimeAction.Context == null && timeAction.Context == null);
                    if (withinTickTolerance && contextMatches) return false;
                }
            }

            return true;
        }

        //Pass -1 as fromtick to undo time actions before last storedtick 
        public static void UndoAndRemoveTimeActions(ITimeObject tObj, TimeActionArgs args, int fromTick = -1) => I._UndoAndRemoveTimeActions(tObj, args, fromTick);


        /// <summary>
        /// Undoes and drops tObj's own actions at fromTick or later. The default -1 takes in every
        /// action at tick 0 or above. Each dropped action also leaves the tick and target indexes,
        /// and a missing tick entry throws. Tick lists left empty stay in the dictionary here.
        /// </summary>
        void _UndoAndRemoveTimeActions(ITimeObject tObj, TimeActionArgs args, int fromTick)
        {
            if (_instigatorTimeActionDict.TryGetValue(tObj, out List<TimeAction> timeActions))
            {
                timeActions.RemoveAll(action =>
                {
                    if (action.Tick >= fromTick)
                    {
                        if (action.Undo != null) action.Undo?.Invoke(args);
                        if (!_tickToActionDict[action.Tick].Remove(action))
                            throw new Exception($"Unable to remove timeaction of tick {action.Tick} from tickToActionDict");
                        if (action.Target != null) _targetReferencesDict[action.Target].Remove(action);

                        return true;
                    }

                    return false;
                });

                //No more time actions for given obj
                if (timeActions.Count == 0) _instigatorTimeActionDict.Remove(tObj);
            }
        }

        [Server]
        public static void RewindTimeActions(ITimeObject tObj, int from, int to, TimeActionArgs args) => I._RewindTimeActions(tObj, from, to, args);

        /// <summary>
        /// Rewinds actions targeting tObj whose tick is in [to, from], walking the list from its
        /// end. Example: from 900 and to 700 include actions at 700 and at 900.
        /// </summary>
        void _RewindTimeActions(ITimeObject tObj, int from, int to, TimeActionArgs args)
        {
            if (_targetReferencesDict.TryGetValue(tObj, out List<TimeAction> targetActions))
            {
                for (int i = targetActions.Count - 1; i >= 0; i--)
                {
                    var timeAction = targetActions[i];
                    if (timeAction.Tick <= from && timeAction.Tick >= to) timeAction.OnRewind?.Invoke(args);
                }
            }
        }

        [Server]
        public static int ReplayTimeActions(ITimeObject tObj, int from, int to, Func<bool> onReplay, TimeActionArgs args) => I._ReplayTimeActions(tObj, from, to, onReplay, args);

        /// <summary>
        /// Replays actions targeting tObj whose tick is in [from, to], in list order. After each
        /// replay, onReplay is asked whether to go on; a false answer stops the loop and returns
        /// that action's tick. Returns -1 when every match ran or there was none.
        /// </summary>
        int _ReplayTimeActions(ITimeObject tObj, int from, int to, Func<bool> onReplay, TimeActionArgs args)
        {
            if (_targetReferencesDict.TryGetValue(tObj, out List<TimeAction> targetActions))
            {
                for (int i = 0; i<targetActions.Count; i++)
                {
                    var timeAction = targetActions[i];

                    if (timeAction.Tick >= from && timeAction.Tick <= to && timeAction.OnReplay != null && timeAction.OnReplay != null) 
                    {
                        timeAction.OnReplay.Invoke(args);

                        if (onReplay != null && !onReplay.Invoke()) return timeAction.Tick;
                    }   
                }
            }
            return -1;
        }

        /// <summary>
        /// Walks ticks downward from from to to, both inclusive. With from below to, nothing runs.
        /// </summary>
        [Server]
        static void RewindAllTimeActions(int from, int to, TimeActionArgs args)
        {
            for (int i = from; i >= to; i--)
            {
                if (I._tickToActionDict.TryGetValue(i, out List<TimeAction> actions))
                {
                    foreach (var action in actions) action.OnRewind?.Invoke(args);
                }
            }
        }
        /// <summary>
        /// The forward counterpart. With from above to, nothing runs.
        /// </summary>
        [Server]
        static void ReplayAllTimeActions(int from, int to, TimeActionArgs args)
        {
            for (int i = from; i <= to; i++)
            {
                if (I._tickToActionDict.TryGetValue(i, out List<TimeAction> actions)) 
                {
                    foreach (var action in actions) action.OnReplay?.Invoke(args);
                }
            }
        }

        [Server]
        //Time action considers target object faded from existence
        public static void EraseExistence(ITimeObject timeObject, int fromTick = 0, TimeActionArgs args = default) => I._EraseExistence(timeObject, fromTick, args);

        /// <summary>
        /// Removes an object from history from fromTick on. First it undoes what the object did to
        /// others. Then it calls OnTargetUndo on actions aimed at it and removes those actions from
        /// every index. Actions before fromTick are kept in both passes.
        /// </summary>
        void _EraseExistence(ITimeObject timeObject, int fromTick, TimeActionArgs args)
        {
            //undo all changes to other objects
            _UndoAndRemoveTimeActions(timeObject, args, fromTick);

            //target of all time-actions has faded from existence (only remain references that were create after object was destructed)
            if (_targetReferencesDict.TryGetValue(timeObject, out List<TimeAction> targetActions))
            {
                targetActions.RemoveAll(action =>
                {
                    if (action.Tick >= fromTick)
                    {
                        action.OnTargetUndo?.Invoke();

                        if (!_tickToActionDict[action.Tick].Remove(action)) throw new Exception($"Unable to remove timeaction of tick {action.Tick}");
                        // Throws if the instigator has no list, since an action aimed at this
                        // object must also be held by whoever caused it.
                        if (!_instigatorTimeActionDict[action.Instigator].Remove(action)) throw new Exception("unable to remove instigators timeaction from _timeActionDict");

                        return true;
                    }
                    return false;

                });

                if (targetActions.Count == 0) _targetReferencesDict.Remove(timeObject);
            }
        }
        #endregion
    }
}
