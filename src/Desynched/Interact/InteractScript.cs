/*
 * Player-side selection of nearby interactables, plus a networked lever whose toggles are recorded
 * on a timeline. InteractScript fills a dictionary from a child trigger listener's enter and exit
 * events. On each fixed step for the locally controlled pawn, it highlights the nearest entry that
 * a raycast reaches without obstruction. Interact sends that choice to the server, either directly
 * or through a Mirror command, and the server checks it again before calling OnInteract. Lever is
 * the server-authoritative interactable: it spawns a desync copy at startup and records each
 * toggle as a TimeAction. A toggle made on the copy rewinds the present object's history, applies
 * the change at the earlier tick and replays forward.
 */
using System;
using System.Collections.Generic;
using Desynched.Time;
using Desynched.Units;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace Desynched.Interact
{
    /// <summary>
    /// Lives on the pawn's GameObject and needs an InteractCollisionListener somewhere in its
    /// children to receive trigger events.
    /// </summary>
    public class InteractScript : NetworkBehaviour
    {
        private Pawn _pawn;
        /// <summary>
        /// The interactable currently highlighted for this pawn. It is null when nothing qualifies,
        /// and it is the only target Interact will send.
        /// </summary>
        [SerializeField, ReadOnly] private IInteractable closestInteractable;
        /// <summary>
        /// Shared hit buffer for RaycastNonAlloc. At most 32 hits per ray are returned, so further
        /// hits along the same ray are not seen.
        /// </summary>
        private RaycastHit2D[] _hitResults = new RaycastHit2D[32];
        /// <summary>
        /// Restricts highlight selection to the pawn the local player controls, so other players'
        /// pawns never change highlights on this machine.
        /// </summary>
        private bool _ownedByLocalPlayer => _pawn != null && _pawn.IsControlledByLocalPlayer;
        private InteractCollisionListener interactListener;

        public override void OnStartClient()
        {
            // Unity's overloaded equality makes this true for a component that has already been
            // destroyed.
            if (this == null) return;
            
            TryGetComponent(out _pawn);
            // On clients, the script removes itself from any pawn that is not the present object,
            // so only that pawn selects and highlights interactables.
            if (!_pawn.GetIsPresentObject())
            {
                Destroy(this);
                return;
            }
            
            SubscribeInteractListener();
        }

        public override void OnStartServer()
        {
            if (this == null) return;

            TryGetComponent(out _pawn);
            // The server subscribes too, because ServerInteractionInput checks requests against
            // the server's own closeInteractables set.
            SubscribeInteractListener();
        }

        private void SubscribeInteractListener()
        {
            // On a host, both OnStartServer and OnStartClient run, and this guard keeps the
            // handlers from being added twice.
            if (interactListener != null) return;

            // The assignment is tested with Unity's implicit bool conversion, so a missing
            // listener leaves no handlers attached.
            if (interactListener = GetComponentInChildren<InteractCollisionListener>())
            {
                interactListener.OnTriggerEnter += TriggerEnter;
                interactListener.OnTriggerExit += TriggerExit;
            }
        }

        private void TriggerEnter(Collider2D other)
        {
            // The colliding object is used if it implements IInteractable. Otherwise the nearest
            // one up its parent chain is used, so a child collider maps to the interactable that
            // owns it. Re-entering overwrites the same key.
            if (other.TryGetComponent(out IInteractable interactable))
            {
                closeInteractables[other.gameObject] = interactable;
            }
            else
            {
                IInteractable parentInteractable = other.GetComponentInParent<IInteractable>();
                if (parentInteractable != null)
                {
                    closeInteractables[other.gameObject] = parentInteractable;
                }
            }
        }
        
        private void TriggerExit(Collider2D other)
        {
            if (closeInteractables.TryGetValue(other.gameObject, out IInteractable interactable))
            {
                // The highlight and the closest reference are cleared before removal so that
                // FixedUpdate never keeps a target that has left the trigger.
                if (interactable.IsHighlighted)
                {
                    interactable.SetHighlighted(false);
                }

                if (interactable == closestInteractable)
                {
                    closestInteractable = null;
                }

                closeInteractables.Remove(other.gameObject);
            }
        }

        /// <summary>
        /// Keyed by the collider's GameObject rather than the interactable's, so one interactable
        /// can appear under several keys. For this reason the server looks it up with
        /// ContainsValue.
        /// </summary>
        [SerializeField, ReadOnly] private Dictionary<GameObject, IInteractable> closeInteractables = new Dictionary<GameObject, IInteractable>();

        
        private void FixedUpdate()
        {
            // When the set is empty, nothing needs clearing here, because TriggerExit already
            // removed the highlight and the closest reference.
            if (!_ownedByLocalPlayer || closeInteractables.Count == 0) return;
            
            SetClosestInteractable();
        }

        private void SetClosestInteractable()
        {
            IInteractable newClosestInteractable = null;
            float closestDis = float.MaxValue;
            Vector2 origin = transform.position;
            // The mask includes only the layer of the pawn's current time mode, so obstacles in
            // the other timeline do not block the ray.
            string timeLayer = _pawn.GetTimeMode() == TimeMode.Synch ? "Synched" : "Desynched";
            int raycastMask = LayerMask.GetMask("Default", timeLayer, "Pickup");
            
            bool hasInteractable = false;

            foreach (var (dicGameObject, dicInteractable) in closeInteractables)
            {
                if (dicInteractable.CanInteract(_pawn))
                {
                    GameObject thisInteractableGO = dicGameObject;
                    // Measured to the key object's transform, which is the collider's GameObject
                    // and may be a child of the interactable.
                    Vector2 direction = thisInteractableGO.transform.position - transform.position;
                    float dis = direction.magnitude;
                    // The ray length equals the distance to the target, so colliders behind it are
                    // not counted.
                    int length = Physics2D.RaycastNonAlloc(origin, direction.normalized, _hitResults, dis, raycastMask);

                    // A ray with zero hits means the target's collider is not on a masked layer,
                    // and such an entry is never selected.
                    if (length > 0)
                    {
                        bool rayHitsOnlyTarget = true;
                        // The target counts as visible only if every hit belongs to its own
                        // GameObject. For example, a ray that hits a wall and then the target
                        // returns two hits, and the wall makes the test false.
                        for (int i = 0; i < length; i++)
                        {
                            RaycastHit2D hit = _hitResults[i];
                            if (hit.collider.gameObject != thisInteractableGO)
                            {
                                rayHitsOnlyTarget = false;
                            }
                        }

                        // The strict less-than means that on equal distances, the first entry
                        // iterated wins.
                        if (rayHitsOnlyTarget && dis < closestDis)
                        {
                            hasInteractable = true;
                            
                            closestDis = dis;
                            newClosestInteractable = dicInteractable;
                        }
                    }
                }
            }

            // If no candidate was visible this step, any existing highlight is dropped.
            if (!hasInteractable)
            {
                if (closestInteractable != null)
                {
                    closestInteractable.SetHighlighted(false);
                    closestInteractable = null;
                }

                return;
            }
            
            // Highlights change only when the target changes, which avoids swapping materials on
            // every step.
            if (closestInteractable != newClosestInteractable)
            {
                closestInteractable?.SetHighlighted(false);
                closestInteractable = newClosestInteractable;
                closestInteractable?.SetHighlighted(true);
            }
        }

        public void Interact(bool enable)
        {
            if (closestInteractable == null) return;

            if (isServer)
            {
                // The cast needs the interactable to be a MonoBehaviour so that its GameObject can
                // be sent across the network.
                ServerInteractionInput(enable, ((MonoBehaviour) closestInteractable).gameObject);
            }
            else
            {
                CmdInteractionInput(enable, ((MonoBehaviour) closestInteractable).gameObject);
            }
        }

        [Server]
        public void ServerInteractionInput(bool enable, GameObject interactableGO)
        {
            if (interactableGO == null) return;

            // The lookup runs on the sent object itself, so the interactable component must sit on
            // that exact GameObject.
            IInteractable interactable = interactableGO.GetComponent<IInteractable>();
            if (interactable == null) return;
            // The target must be in this pawn's server-side proximity set and must accept the
            // pawn; this is checked again because the object comes from a client.
            if (!closeInteractables.ContainsValue(interactable) || !interactable.CanInteract(_pawn)) return;

            interactable.OnInteract(enable, _pawn);
        }
        
        [Command]
        public void CmdInteractionInput(bool enable, GameObject interactableGO)
        {
            ServerInteractionInput(enable, interactableGO);
        }
    }

    /// <summary>
    /// A two-state switch with one present instance and one desync copy. Its state lives in the
    /// LeverIsActivated SyncVar, which only the server writes.
    /// </summary>
    public class Lever : TimeObjectTemplate, ITimeObject, IInteractable
    {
        public String PrefabName;

        [Header("Interact")]
        [SerializeField] private Material _highlightMat;
        private Material _baseMat;
        private SpriteRenderer _handleSpriteRenderer;
        private SpriteRenderer _baseSpriteRenderer;
        public bool IsHighlighted { get; set; }

        [Header("Lever")]
        [SerializeField] private Sprite _handleActiveSprite;
        [SerializeField] private Sprite _handleDisabledSprite;
        [SerializeField] private GameObject _handle;
        [SerializeField] private GameObject _base;
        [SerializeField] private bool _startActive;
        [SerializeField] private UnityEvent<TimeMode> _OnActivate;
        [SerializeField] private UnityEvent<TimeMode> _OnDeactivate;
        public bool TimedLever;
        public float TimedLever_SecondsActive;
        /// <summary>
        /// Holds -10 while no timed deactivation is pending. Otherwise it holds the sync tick that
        /// FixedUpdate compares against for equality.
        /// </summary>
        [ReadOnly] [SerializeField] private int TimedLever_TickToDeactivateOn = -10;
        private readonly int _hash_IsActive = Animator.StringToHash("IsActive");
        private Animator _animator;

        private GameObject _Prefab;

        [ReadOnly, SyncVar(hook = nameof(Hook_OnLeverActiveChanged))] public bool LeverIsActivated;
        /// <summary>
        /// Writes the field, marks sync bit 7 dirty and runs the hook. SetVisuals writes the state
        /// through this property on the server.
        /// </summary>
        public bool NetworkLeverIsActivated { get => LeverIsActivated; set => GeneratedSyncVarSetter(value, ref LeverIsActivated, 1UL << 7, Hook_OnLeverActiveChanged); }

        [SerializeField] private bool CanBeHitByProjectile;
        /// <summary>
        /// Remembers the last samePhase value, so that SetHighlighted can restore the Desync
        /// material property after swapping back to the base material.
        /// </summary>
        private bool SyncVisualsApplied = false;

        #region Hooks
        private void Hook_OnLeverActiveChanged(bool oldState, bool newState)
        {
            // The server already animated in SetVisuals. Before network spawn finishes,
            // OnStartClient applies the state instead, without sound.
            if (isServer || !networkSpawned) return;
            
            SetVisuals(newState);
        }
        #endregion

        protected override void Awake()
        {
            _animator = _handle.GetComponent<Animator>();
            _baseSpriteRenderer = _base.GetComponent<SpriteRenderer>();
            _handleSpriteRenderer = _handle.GetComponent<SpriteRenderer>();
            // Both renderers start with the material returned by GetDesyncMaterial; SetHighlighted
            // later swaps only the handle's.
            _baseMat = gameObject.GetDesyncMaterial();
            _baseSpriteRenderer.material = _baseMat;
            _handleSpriteRenderer.material = _baseMat;
            
            // CreateCopy instantiates this prefab, so PrefabName must be set before Awake.
            _Prefab = Resources.Load<GameObject>("NetworkPrefabs/Interact/" + PrefabName);

            NetworkIsActive = true;
        }

        /// <summary>
        /// Edit-time preview only: it swaps the handle sprite and does not touch the animator or
        /// the network state.
        /// </summary>
        private void SetInitialState(bool active)
        {
            SpriteRenderer handleSR = _handle.GetComponent<SpriteRenderer>();
            Sprite sprite = active ? _handleActiveSprite : _handleDisabledSprite;
            if (handleSR.sprite != sprite)
            {
                handleSR.sprite = sprite;
            }
        }
        
        private void OnValidate() => SetInitialState(_startActive);

        private void ServerInitialize()
        {
            // The spawned copy runs OnStartServer as well, and this guard stops it from making a
            // copy of its own.
            if (IsCopy) return;
            
            // The SyncVar is set first, so that CreateCopy can pass the starting state to the
            // copy.
            SetVisuals(_startActive, false);
            CreateCopy(TimeObjectType.Desync);
        }
        
        public override void OnStartServer()
        {
            ServerInitialize();
        }
        
        public override void OnStartClient()
        {
            base.OnStartClient();
            SetVisuals(LeverIsActivated, false);
        }

        protected override void SetVisible(bool visible)
        {
            _base.SetActive(visible);
            _handle.SetActive(visible);

            // When a hidden copy becomes visible with a stale animator, the target state is played
            // at normalized time 1 so the flip animation is skipped.
            if (IsCopy && visible && _animator.GetBool(_hash_IsActive) != LeverIsActivated)
            {
                string animationName = LeverIsActivated ? "active" : "inactive";
                _animator.Play(animationName, 0, 1);
                _animator.SetBool(_hash_IsActive, LeverIsActivated);
            }
        }

        public override void ChangeVisuals(bool samePhase)
        {
            // The Desync property is 0 when the lever and the viewer share a phase, and 1
            // otherwise.
            _baseSpriteRenderer.material.SetInt(Desync, samePhase ? 0 : 1);
            _handleSpriteRenderer.material.SetInt(Desync, samePhase ? 0 : 1);
            SyncVisualsApplied = samePhase;
        }

        protected override void CreateCopy(TimeObjectType timeObjectType)
        {
            // Only one copy is allowed per lever; a second call throws.
            if (_desyncCopy != null) throw new Exception(name + " tried to create duplicate desync copy");

            Transform copyTransform = transform;
            GameObject copy = Instantiate(_Prefab, copyTransform.position, copyTransform.rotation);
            
            _desyncCopy = copy.GetComponent<Lever>();
            
            var instObj = (Lever) _desyncCopy;

            instObj.name = name + "DESYNC_COPY_" + ++CopyId;
            instObj.Network_timeObjectType = timeObjectType;
            instObj._presentObject = this;
            instObj.tag = tag;
            instObj.Network_TimeMode = TimeMode.Desynch;
            instObj.TimedLever = TimedLever;
            instObj.TimedLever_SecondsActive = TimedLever_SecondsActive;
            instObj.CanBeHitByProjectile = CanBeHitByProjectile;
            
            // The copy's sorting order and layer are matched so it draws at the same depth as the
            // present lever.
            SortingGroup rendererSortingGroup = GetComponent<SortingGroup>();
            SortingGroup desyncRendererSortingGroup = instObj.GetComponent<SortingGroup>();
            desyncRendererSortingGroup.sortingOrder = rendererSortingGroup.sortingOrder;
            desyncRendererSortingGroup.sortingLayerID = rendererSortingGroup.sortingLayerID;
            
            // Spawning comes first because SetVisuals writes the SyncVar only when isServer is
            // true, which holds for the copy once it has been spawned.
            NetworkServer.Spawn(instObj.gameObject);
            instObj.SetVisuals(LeverIsActivated, false);
        }
        
        private void SetVisuals(bool active, bool audio = true)
        {
            // Clients receive the state through the SyncVar hook, which animates without sound.
            if (isServer) NetworkLeverIsActivated = active;
            if (audio) Audio.AudioManager.PlaySoundAtPosition(transform.position, "lever", _TimeMode);
            _animator.SetBool(_hash_IsActive, active);
        }
        
        /// <summary>
        /// Present aimed at the present object is sent on to its desync copy, and Past applies to
        /// this object. Only Both fires events and records a TimeAction, and only on the server.
        /// </summary>
        private void SetActive(bool active, TimeActionTarget timeActionTarget, int tick, TimeActionMode timeActionMode = TimeActionMode.Server)
        {
            if (timeActionTarget == TimeActionTarget.Present && IsPresentObject)
            {
                var desyncLever = (Lever) _desyncCopy;
                desyncLever.SetActive(active, timeActionTarget, tick, timeActionMode);
                return;
            }
            
            // Repeating the current state is ignored, so no event fires and no action is recorded.
            if (LeverIsActivated == active) return;
            
            SetVisuals(active);

            if (!isServer) return;

            Lever present = (Lever) GetPresentObject();
            // LeverIsActivated already holds the new state here. The events are always the present
            // lever's, and they are invoked with this object's time mode.
            UnityEvent<TimeMode> evt = LeverIsActivated ? present._OnActivate : present._OnDeactivate;
            evt?.Invoke(_TimeMode);

            if (timeActionTarget != TimeActionTarget.Both) return;
            
            // In sync mode, when the two ticks are equal, the desync copy mirrors a server-side
            // toggle so both timelines stay identical.
            if (TimeManager.TimeMode == TimeMode.Synch && TimeManager.syncTick == TimeManager.desyncTick &&
                timeActionMode == TimeActionMode.Server)
            {
                SetActive(active, TimeActionTarget.Present, CurrentTick);
            }
                    
            CurrentTick = tick;
            
            // Turning the lever off cancels any pending timed deactivation.
            if (TimedLever && !active) TimedLever_TickToDeactivateOn = -10;
            
            // The first lambda applies the opposite state and the second applies the new state.
            // Each is routed to the desync copy in desync mode and to this object otherwise.
            TimeAction timeAction = new TimeAction(
                null,
                a => { if (a.TimeMode == TimeMode.Desynch) SetActive(!active, TimeActionTarget.Present, tick, a.TimeActionMode); else SetActive(!active, TimeActionTarget.Past, tick, a.TimeActionMode); },
                a => { if (a.TimeMode == TimeMode.Desynch) SetActive(active, TimeActionTarget.Present, tick, a.TimeActionMode); else SetActive(active, TimeActionTarget.Past, tick, a.TimeActionMode); },
                active,
                GetPresentObject(),
                null);

            this.TryRegisterTimeAction(timeAction);
        }

        /// <summary>
        /// Rewinds the present lever's recorded actions from syncTick back to currentTick, toggles
        /// both copies at that tick and then replays forward, so later recorded actions reapply on
        /// top of the change.
        /// </summary>
        private void SetActiveFromPast(bool active, int currentTick)
        {
            if (!isServer) return;
            
            ITimeObject present = GetPresentObject();
            TimeManager.RewindTimeActions(present, TimeManager.syncTick, currentTick, new TimeActionArgs { TimeMode = TimeMode.Synch, TimeActionMode = TimeActionMode.Verification});
            
            ((Lever)present).SetActive(active, TimeActionTarget.Both, currentTick);
            ((Lever)GetDesyncObject()).SetActive(active, TimeActionTarget.Present, currentTick);
            
            TimeManager.ReplayTimeActions(present, currentTick, TimeManager.syncTick, null, new TimeActionArgs { TimeMode = TimeMode.Synch, TimeActionMode = TimeActionMode.Verification});
        }
        
        protected override void FixedUpdate()
        {
            // Only the server-side present lever counts down, and it fires only on the exact tick
            // it stored.
            if (!TimedLever || !isServer || !IsPresentObject) return;
            
            if (TimeManager.syncTick == TimedLever_TickToDeactivateOn)
            {
                SetActive(false, TimeActionTarget.Both, TimeManager.syncTick);
            }
        }

        [Server]
        public void OnInteract(bool pressed, Pawn interactingPawn)
        {
            // Only presses are handled; releases are ignored.
            if (!pressed || !isServer) return;
            
            bool startState = LeverIsActivated;
            
            if (GetIsDesyncCopy())
            {
                // Interacting with the desync copy changes the past at desyncTick, not at the
                // current tick.
                SetActiveFromPast(!LeverIsActivated, TimeManager.desyncTick);
                
                if (!startState && TimedLever) TimedLeverFromPast(TimeManager.desyncTick);
            }
            else
            {
                SetActive(!startState, TimeActionTarget.Both, TimeManager.syncTick);

                if (TimedLever && !startState)
                {
                    // For example, 2.5 seconds at 50 ticks per second gives 125 ticks, so the
                    // deactivation tick becomes syncTick + 125. The cast truncates any fractional
                    // tick.
                    int ticksOn = (int) (TimedLever_SecondsActive * TimeManager.ticksPerSecond);
                    TimedLever_TickToDeactivateOn = TimeManager.syncTick + ticksOn;
                }
            }
        }
        
        /// <summary>
        /// Every pawn may interact; proximity and line of sight are checked by InteractScript.
        /// </summary>
        public bool CanInteract(Pawn interactingPawn) => true;

        /// <summary>
        /// For example, with a start tick of 100 and 125 ticks of activity, the off tick is 225. At
        /// syncTick 200 it is scheduled, at 225 the lever switches off now, and at 300 the history
        /// is rewound to 225, switched off and replayed to 300.
        /// </summary>
        private void TimedLeverFromPast(int currentTick)
        {
            int ticksOn = (int) (TimedLever_SecondsActive * TimeManager.ticksPerSecond);
            int pastTickToDeactivateOn = currentTick + ticksOn;
                    
            ITimeObject present = GetPresentObject();
            var presentLever = (Lever)present;
            
            if (TimeManager.syncTick < pastTickToDeactivateOn)
            {
                presentLever.TimedLever_TickToDeactivateOn = pastTickToDeactivateOn;
            }
            else if (TimeManager.syncTick == pastTickToDeactivateOn)
            {
                presentLever.SetActive(false, TimeActionTarget.Both, pastTickToDeactivateOn);
            }
            else
            {
                TimeManager.RewindTimeActions(present, TimeManager.syncTick, pastTickToDeactivateOn, new TimeActionArgs { TimeMode = TimeMode.Synch, TimeActionMode = TimeActionMode.Verification});
                
                presentLever.SetActive(false, TimeActionTarget.Both, pastTickToDeactivateOn);
                SetActive(false, TimeActionTarget.Present, pastTickToDeactivateOn);
                
                TimeManager.ReplayTimeActions(present, pastTickToDeactivateOn, TimeManager.syncTick, null, new TimeActionArgs { TimeMode = TimeMode.Synch, TimeActionMode = TimeActionMode.Verification});
            }
        }

        
        public void OnHitByProjectile(TimeMode timeMode, int tick)
        {
            if (!CanBeHitByProjectile)
            {
                return;
            }
            
            var startState = LeverIsActivated;
            
            // A hit on the copy between the desync and sync ticks reads the present lever's state
            // at that tick by rewinding, then replays straight back. Otherwise the copy's own
            // state is toggled.
            if (GetIsDesyncCopy())
            {
                if (tick > TimeManager.desyncTick && tick < TimeManager.syncTick)
                {
                    ITimeObject present = GetPresentObject();
                    var presentLever = (Lever)present;
                    
                    TimeManager.RewindTimeActions(present, TimeManager.syncTick, tick, new TimeActionArgs { TimeMode = TimeMode.Synch, TimeActionMode = TimeActionMode.Verification});

                    startState = presentLever.LeverIsActivated;
                    
                    TimeManager.ReplayTimeActions(present, tick, TimeManager.syncTick, null, new TimeActionArgs { TimeMode = TimeMode.Synch, TimeActionMode = TimeActionMode.Verification});
                }
                
                SetActiveFromPast(!startState, tick);
                
                if (!startState && TimedLever) TimedLeverFromPast(tick);
            }
            else
            {
                // Here LeverIsActivated still equals startState, so the toggle and the timer
                // condition agree.
                SetActive(!LeverIsActivated, TimeActionTarget.Both, tick);

                if (TimedLever && !startState)
                {
                    int ticksOn = (int) (TimedLever_SecondsActive * TimeManager.ticksPerSecond);
                    TimedLever_TickToDeactivateOn = tick + ticksOn;
                }
            }
        }
        
        public void SetHighlighted(bool highlight)
        {
            IsHighlighted = highlight;
            // Only the handle changes material, and the base renderer keeps its own.
            _handleSpriteRenderer.material = IsHighlighted ? _highlightMat : _baseMat;
            
            // Swapping back to the base material can lose the Desync value, so it is applied again
            // from the last recorded phase.
            if (!highlight) ChangeVisuals(SyncVisualsApplied);
        }
        
        #region State & Sync

        /// <summary>
        /// The lever keeps no per-tick snapshots; its history exists only in the registered
        /// TimeActions.
        /// </summary>
        public override void StoreState(int tick) {}

        public void DesyncUpdate(int tick) {}

        public bool SyncUpdate(int tick, float deltaTime) => true;

        public bool HasTickAndTimeState(int tick) => true;

        public void SetSyncObjectStateToTick(int tick)
        {
            // Only the present lever may be set to a tick; a copy throws.
            if (IsCopy) throw new Exception("SetSyncObject called on copy");
        }

        #endregion
    }
}
