/*
 * A networked door that shows one of two child visuals, opened or closed, and keeps its open flag
 * in a Mirror sync var. The server sets the start state in OnStartServer, and pure clients apply
 * the synced value when they start and again through the sync var hook. Every change goes through
 * SetState. In desynch mode on the present door, SetState is sent on to a separate desync copy,
 * which CreateCopy instantiates from a Resources prefab and spawns on the network. Both visuals
 * share one desync material, and ChangeVisuals sets its shader values.
 */
using System;
using Desynched.Time;
using Desynched.Units;
using Mirror;
using UnityEngine;

namespace Desynched.Interact
{
    public class Door : TimeObjectTemplate, ITimeObject
    {
        // sync vars
        [SyncVar(hook = nameof(Hook_OnIsOpenedChanged))]
        public bool IsOpened;

        [SerializeField] private string PrefabName;
        /// <summary>
        /// Loaded in Awake from the NetworkPrefabs/Interact folder of Resources, using PrefabName;
        /// CreateCopy instantiates it for the desync copy.
        /// </summary>
        private GameObject _Prefab;
        
        [SerializeField] public bool OpenedAtStart;

        [SerializeField] private GameObject _openedDoor;
        [SerializeField] private GameObject _closedDoor;
        protected SpriteRenderer[] _openedDoorSpriteRenderers;
        protected SpriteRenderer[] _closedDoorSpriteRenderers;
        
        protected override void Awake()
        {
            _Prefab = Resources.Load<GameObject>("NetworkPrefabs/Interact/" + PrefabName);
            
            // One of the two visuals is inactive (OnValidate shows only the start state), so
            // inactive renderers are collected too.
            _openedDoorSpriteRenderers = _openedDoor.GetComponentsInChildren<SpriteRenderer>(true);
            _closedDoorSpriteRenderers = _closedDoor.GetComponentsInChildren<SpriteRenderer>(true);

            // Every renderer of both visuals gets the material from GetDesyncMaterial, so
            // ChangeVisuals can drive them together.
            var material = gameObject.GetDesyncMaterial();
            foreach (SpriteRenderer sr in _openedDoorSpriteRenderers)
            {
                sr.material = material;
            }
            
            foreach (SpriteRenderer sr in _closedDoorSpriteRenderers)
            {
                sr.material = material;
            }

            IsActive = true;

            // Keeps both visual roots on the object's layer whenever it changes.
            OnLayerChanged += OnLayerChange;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            // Setting the sync var first makes the start state reach clients; SetState then shows
            // it on the server.
            IsOpened = OpenedAtStart;
            SetState(OpenedAtStart);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            
            // A host already applied the state in OnStartServer, so only pure clients apply the
            // synced value here.
            if (isServer)
            {
                return;
            }
            
            SetState(IsOpened);
        }

        protected void OnValidate()
        {
            // Updates the visuals in the editor whenever the start state is edited.
            SetState(OpenedAtStart);
        }

        protected void OnLayerChange(int layer)
        {
            _closedDoor.layer = layer;
            _openedDoor.layer = layer;
        }
        
        public void OpenDoor(TimeMode timeMode)
        {
            SetState(true, timeMode);
        }
        public void CloseDoor(TimeMode timeMode)
        {
            SetState(false, timeMode);
        }
        
        // hooks that define what happens when a sync var changes values
        protected void Hook_OnIsOpenedChanged(bool oldState, bool newState)
        {
            // Skipped before the network spawn and on the server, where SetState has already
            // changed the visuals.
            if (!networkSpawned || isServer)
            {
                return;
            }

            SetState(newState, _TimeMode);
        }
        
        protected void SetState(bool opened, TimeMode timeMode = TimeMode.Synch)
        {
            // Example: a desynch-mode call on the present door changes only its desync copy, or
            // nothing if no copy exists, and the present door keeps its own state.
            if (timeMode == TimeMode.Desynch && IsPresentObject)
            {
                Door doorDesync = (Door)_desyncCopy;
                doorDesync?.SetState(opened, timeMode);
                
                return;
            }
              
            // The two roots are always set opposite to each other, so one shows the opened door
            // and the other is hidden.
            _openedDoor.SetActive(opened);
            _closedDoor.SetActive(!opened);
            
            IsOpened = opened;
        }
        
        protected override void CreateCopy(TimeObjectType timeObjectType)
        {
            // Only desync copies are built; any other type throws.
            if (timeObjectType != TimeObjectType.Desync)
            {
                throw new Exception("only desync copy supported");
            }
            
            Transform myTransform = transform;
            GameObject copy = Instantiate(_Prefab, myTransform.position, myTransform.rotation);
            _desyncCopy = copy.GetComponent<Door>();
            Door door = (Door)_desyncCopy;
            // The copy gets the same start state, which its own OnStartServer applies after the
            // spawn below.
            door.OpenedAtStart = OpenedAtStart;
            // CopyId is incremented before it is appended, so each copy gets a new suffix.
            door.name = name + "DESYNC_COPY_" + ++CopyId;

            door._timeObjectType = timeObjectType;
            // The back link ties the copy to this present door, and the copy itself runs in
            // desynch mode.
            door._presentObject = this;
            door.tag = tag;
            door._TimeMode = TimeMode.Desynch;
            
            // NetworkServer.Spawn needs an active server, so copies are created on the server.
            NetworkServer.Spawn(door.gameObject);
        }
        
        protected override void SetVisible(bool visible)
        {
            // Only each renderer's GameObject is toggled; which of the two visuals shows stays
            // with the roots that SetState sets.
            foreach (SpriteRenderer sr in _openedDoorSpriteRenderers)
            {
                sr.gameObject.SetActive(visible);
            }
            
            foreach (SpriteRenderer sr in _closedDoorSpriteRenderers)
            {
                sr.gameObject.SetActive(visible);
            }
        }

        public override void ChangeVisuals(bool samePhase)
        {
            foreach (SpriteRenderer sr in _openedDoorSpriteRenderers)
            {
                // Desync is 0 for the same phase and 1 otherwise; going through .material changes
                // each renderer's own material instance, so every renderer is set one by one.
                sr.material.SetInt(TimeObjectTemplate.Desync, samePhase ? 0 : 1);
            }
            
            foreach (SpriteRenderer sr in _closedDoorSpriteRenderers)
            {
                sr.material.SetInt(TimeObjectTemplate.Desync, samePhase ? 0 : 1);
            }

            if (!samePhase)
            {
                // One seed in the range 0 to 998 is shared by all renderers of both visuals.
                int seed = UnityEngine.Random.Range(0, 999);
                
                foreach (SpriteRenderer sr in _openedDoorSpriteRenderers)
                {
                    sr.material.SetFloat(TimeObjectTemplate.Seed, seed);
                }
            
                foreach (SpriteRenderer sr in _closedDoorSpriteRenderers)
                {
                    sr.material.SetFloat(TimeObjectTemplate.Seed, seed);
                }
            }
        }
        
        #region Synchronizable
        public bool HasTickAndTimeState(int tick)
        {
            // The door keeps no per-tick history: every tick reports a state, and storing or
            // restoring does nothing.
            return true;
        }

        public void SetSyncObjectStateToTick(int tick)
        {
        }
        
        public override void StoreState(int tick)
        {
        }
        #endregion

        #region TimeObject
        public void DesyncUpdate(int tick)
        {
        }

        /// <summary>
        /// No per-tick work in either time mode; SyncUpdate returns true on every tick.
        /// </summary>
        public bool SyncUpdate(int tick, float deltaTime)
        {
            return true;
        }
        #endregion
    }
}
