/*
 * Base behaviour for a networked object that exists as a present object plus desync and sync
 * copies, linked through net ids held in SyncVars. On the server, OnStartServer seeds the physics
 * data and lets the subclass create a desync copy. On clients, OnStartClient turns the stored net
 * ids into references, then registers with TimeManager and refreshes its state. Time mode,
 * activity and physics data travel as SyncVars whose hooks re-run the local handlers on clients,
 * while the server or the owning side applies changes directly. Each FixedUpdate writes the cached
 * physics data onto the Rigidbody2D, scaling velocity by the time scale of the current mode.
 */
using System;
using Desynched.Network;
using Mirror;
using UnityEngine;
using UnityEngine.Serialization;

namespace Desynched.Time
{
    /// <summary>
    /// Subclasses supply SetVisible, CreateCopy and StoreState; linking, visibility, teleporting
    /// and physics syncing are handled here.
    /// </summary>
    public abstract class TimeObjectTemplate : NetworkBehaviour, ITimeObject
    {
        #region VARIABLES 

        protected NetworkTransform _networkTransform;
        protected SpriteRenderer _spriteRenderer;
        protected SpriteRenderer[] _spriteRenderers;
        private Rigidbody2D _rb;
        
        
        public TimeObjectTickData TimeObjectTickData = new();

        #region Network Variables

        [Header("TimeObject")] 
        
        [SyncVar, ReadOnly]
        public TimeObjectType _timeObjectType;
        /// <summary>
        /// Each wrapper property passes its own dirty bit (0 for this one, up to 6 for the physics
        /// data) plus its hook, so every SyncVar is marked dirty separately.
        /// </summary>
        public TimeObjectType Network_timeObjectType { get => _timeObjectType; set => GeneratedSyncVarSetter(value, ref _timeObjectType, 1UL << 0, null); }
        
        [SyncVar(hook = nameof(Hook_OnTimeModeChanged)), SerializeField, ReadOnly]
        protected TimeMode _TimeMode;
        /// <summary>
        /// Hook_OnTimeModeChanged ignores server-side calls, so SetTimeMode calls
        /// LocalOnTimeModeChanged itself after writing this property.
        /// </summary>
        public TimeMode Network_TimeMode { get => _TimeMode; set => GeneratedSyncVarSetter(value, ref _TimeMode, 1UL << 1, Hook_OnTimeModeChanged); }
        
        /// <summary>
        /// Resolved from the net id SyncVars below; each stays null until NetworkHelper finds the
        /// matching object.
        /// </summary>
        protected ITimeObject _desyncCopy;
        protected ITimeObject _syncCopy;
        protected ITimeObject _presentObject;

        /// <summary>
        /// A value of 0 means no linked object, and OnStartClient only resolves ids greater than 0.
        /// </summary>
        [ReadOnly]
        [SyncVar(hook = nameof(Hook_OnDesyncCopyNetIdChanged)),
         SerializeField]
        protected uint _desyncCopyNetId;
        public uint Network_desyncCopyNetId { get => _desyncCopyNetId; set => GeneratedSyncVarSetter(value, ref _desyncCopyNetId, 1UL << 2, Hook_OnDesyncCopyNetIdChanged); }
        [ReadOnly]
        [SyncVar(hook = nameof(Hook_OnPresentObjNetIdChanged)),
         SerializeField]
        protected uint _presentObjectNetId;
        public uint Network_presentObjectNetId { get => _presentObjectNetId; set => GeneratedSyncVarSetter(value, ref _presentObjectNetId, 1UL << 3, Hook_OnPresentObjNetIdChanged); }
        [ReadOnly]
        [SyncVar(hook = nameof(Hook_OnSyncCopyNetIdChanged)),
         SerializeField]
        protected uint _syncCopyNetId;
        public uint Network_syncCopyNetId { get => _syncCopyNetId; set => GeneratedSyncVarSetter(value, ref _syncCopyNetId, 1UL << 4, Hook_OnSyncCopyNetIdChanged); }
        
        [SyncVar(hook = nameof(Hook_OnIsActiveChanged)), SerializeField, ReadOnly]
        public bool IsActive;
        public bool NetworkIsActive { get => IsActive; set => GeneratedSyncVarSetter(value, ref IsActive, 1UL << 5, Hook_OnIsActiveChanged); }
        
        /// <summary>
        /// Local only and not synced; the object is shown only when this and IsActive are both
        /// true.
        /// </summary>
        [SerializeField, ReadOnly]
        protected bool VisibleToClient;
        
        #endregion
        
        #region Shader Values

        /// <summary>
        /// Property ids are looked up once and shared by all instances; ChangeVisuals writes Desync
        /// and Seed.
        /// </summary>
        protected static readonly int Seed = Shader.PropertyToID("Seed");
        protected static readonly int Desync = Shader.PropertyToID("DesyncEffect");
        protected static readonly int HitEffect = Shader.PropertyToID("HitEffect");
        protected static readonly int Alpha = Shader.PropertyToID("Alpha");

        #endregion
        
        #region Events
        protected Action OnDestroyed;
        #endregion

        #region TIME SCALE
        protected abstract void SetVisible(bool visible);
        protected abstract void CreateCopy(TimeObjectType timeObjectType);
        
        #endregion

        public bool ClientAuthority;
        /// <summary>
        /// Starts at -1 and GetCopyId returns it as it stands.
        /// </summary>
        protected int CopyId = -1;

        /// <summary>
        /// When false, SetPhysicsData only updates the local cache and sends nothing.
        /// </summary>
        [Header("Physics")] public bool SyncPhysicData = true;
        
        /// <summary>
        /// Carries physics data to other peers; its hook copies incoming values into
        /// _cachedPhysicsData, which is what ApplyPhysicsData and GetVelocity read.
        /// </summary>
        [SyncVar(hook = nameof(Hook_OnSynchedPhysicsDataChanged))]
        private PhysicsData _synchedPhysicsData;
        public PhysicsData Network_synchedPhysicsData { get => _synchedPhysicsData; set => GeneratedSyncVarSetter(value, ref _synchedPhysicsData, 1UL << 6, Hook_OnSynchedPhysicsDataChanged); }
        private PhysicsData _cachedPhysicsData; 
        
        #endregion

        #region INIT

        /// <summary>
        /// TryGetComponent leaves a field null when the component is absent, and later code checks
        /// _rb and _networkTransform before use. The renderer gets the material from
        /// GetDesyncMaterial so ChangeVisuals can set shader properties on it.
        /// </summary>
        protected virtual void Awake()
        {
            TryGetComponent(out _networkTransform);
            TryGetComponent(out _spriteRenderer);
            TryGetComponent(out _rb);

            _spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
            
            if (_spriteRenderer)
                _spriteRenderer.material = gameObject.GetDesyncMaterial();
        }

        protected virtual void FixedUpdate()
        {
            ApplyPhysicsData();
        }

        /// <summary>
        /// On a client that is not the server, copies are renamed with their present object's id,
        /// copy kind and own id. For example, a desync copy with present id 5 and own id 9 gets
        /// "(5)DESYNC_COPY(9)" appended. Ids of 0 are skipped because 0 marks an unset link.
        /// </summary>
        public override void OnStartClient()
        {
            if (!isServer && _timeObjectType != TimeObjectType.PresentObject)
                name += $"({_presentObjectNetId}){(_timeObjectType == TimeObjectType.Desync ? "DESYNC" : "SYNC")}_COPY({netId})";

            if(!isServer && IsPresentObject)
                name += $"({netId})";

            if(_desyncCopyNetId > 0)
                SetDesyncCopyReference(_desyncCopyNetId);

            if(_syncCopyNetId > 0)
                SetSyncCopyReference(_syncCopyNetId);

            if(_presentObjectNetId > 0)
                SetPresentObjReference(_presentObjectNetId);
            
            // The links are resolved before the object registers and before its state is
            // refreshed.
            RegisterTimeObject();
            TimeManager.UpdateTimeObjectState(this);
        }
        /// <summary>
        /// The server starts with Simulated set to true and keeps the cached velocity. A copy is
        /// created only by a present object that has no desync copy yet, so copies never spawn
        /// further copies.
        /// </summary>
        public override void OnStartServer()
        {
            name += $"({netId})";
            InitPhysicsData(new PhysicsData(_cachedPhysicsData.Velocity, true));
            if (IsPresentObject && _desyncCopy == null)
                CreateCopy(TimeObjectType.Desync);
        }
        #endregion

        #region TIMEMODE CHANGED
        /// SYNC HOOK
        public void Hook_OnTimeModeChanged(TimeMode oldTimeMode, TimeMode newTimeMode)
        {
            // Returns while netId is 0, before the object is spawned, and on the server, where
            // SetTimeMode already runs LocalOnTimeModeChanged.
            if (netId == 0) return;
            
            if (isServer)
                return;
            LocalOnTimeModeChanged();
        }
        #endregion
        
        public int GetCopyId() => CopyId;
        
        #region TIME PROPS

        public int CurrentTick { get; set; }
        protected string debugTick => $"CurrentTick: {CurrentTick}, desyncTick: {TimeManager.desyncTick}, syncTick: {TimeManager.syncTick}";
        protected bool IsCopy => _timeObjectType != TimeObjectType.PresentObject;

        protected bool IsPresentObject => _timeObjectType == TimeObjectType.PresentObject;

        /// <summary>
        /// For example, with _TimeMode set to Desynch velocity is scaled by
        /// TimeManager.desyncTimeScale. Any other mode uses syncTimeScale.
        /// </summary>
        public float CurrentTimeScale => _TimeMode == TimeMode.Desynch ? TimeManager.desyncTimeScale : TimeManager.syncTimeScale;
        #endregion

        public abstract void StoreState(int tick);
        
        public TimeMode GetTimeMode() => _TimeMode;

        public bool GetIsDesyncCopy() => _timeObjectType == TimeObjectType.Desync; 
        public bool GetIsSyncCopy() => _timeObjectType == TimeObjectType.Sync;
        public bool GetIsPresentObject() => _timeObjectType == TimeObjectType.PresentObject;

        #region TIME OBJECT CHECKS/GETTING FUNCTIONS

        /// <summary>
        /// Each getter returns this when the object is itself the requested kind, and otherwise the
        /// resolved link. That link is null if its net id was never set or was not found.
        /// </summary>
        public ITimeObject GetSyncObject() => !GetIsSyncCopy() ? _syncCopy : this;

        public ITimeObject GetDesyncObject() => !GetIsDesyncCopy() ? _desyncCopy : this;
        public ITimeObject GetPresentObject() => !IsCopy ? this : _presentObject;

        public TimeObjectType GetTimeObjectType() => _timeObjectType;
        
        public virtual bool GetIsProjectile() => false;
        public virtual bool GetIsPlayer() => false;
        public bool GetIsActive() => IsActive;

        #endregion

        #region TIMEMODE

        public void SetTimeMode(TimeMode timeMode)
        {
            Network_TimeMode = timeMode;
            LocalOnTimeModeChanged();
        }

        
        #endregion

        #region EFFECTS

        /// <summary>
        /// When samePhase is true the Desync flag is cleared. When false it is set to 1 and a fresh
        /// random Seed in 0 to 1 is drawn on every call. Requires _spriteRenderer, which Awake
        /// leaves null when the GameObject has no SpriteRenderer.
        /// </summary>
        public virtual void ChangeVisuals(bool samePhase)
        {
            _spriteRenderer.material.SetInt(Desync, samePhase ? 0 : 1);
        
            if (!samePhase)
                _spriteRenderer.material.SetFloat(Seed, UnityEngine.Random.value);
             
        }

        #endregion

        #region VISIBILITY/ACTIVATION

        public void SetClientVisible(bool visible)
        {
            VisibleToClient = visible;
            
            // The non-short-circuit & on two bools gives the same result as &&.
            if (IsActive & visible)
                SetVisible(true);
            else
                SetVisible(false);
        }

        [Server]
        public virtual void SetTimeActive(bool active)
        {
            // Outside an active server the call only logs a warning and returns.
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void Desynched.Time.TimeObjectTemplate::SetTimeActive(System.Boolean)' called when server was not active"); return; }
            // The SyncVar carries the flag to clients, whose hook calls LocalSetTimeActive; the
            // server calls it directly on the next line.
            NetworkIsActive = active;
            LocalSetTimeActive(active);
        }

        /// SYNC HOOK
        private void Hook_OnIsActiveChanged(bool oldActive, bool newActive)
        {
            if (!isClient) return;
            LocalSetTimeActive(newActive);
        }
        protected virtual void LocalSetTimeActive(bool active)
        {
            SetVisible(active && VisibleToClient);
        }
        #endregion
        
        #region CHANGING TRANSFORM

        /// <summary>
        /// With the default tolerance of 0.5, a jump of 0.8 units on an object with authority also
        /// goes through TeleportToPosition, while a move of 0.3 only sets the position. The final
        /// assignment runs in both cases.
        /// </summary>
        protected void UpdatePosition(Vector2 newPosition, float teleportTolerance = 0.5f)
        {
            var distance = Vector2.Distance(transform.position, newPosition);
            if (hasAuthority && distance > teleportTolerance)
                TeleportToPosition(newPosition);
            transform.position = newPosition;
        }
        
        /// <summary>
        /// Without authority the request goes out as a ClientRpc, and only the client that holds
        /// authority acts on it.
        /// </summary>
        public void TeleportToPosition(Vector2 position)
        {
            if (!hasAuthority)
                ClientTeleportToPosition(position);
            else
                AuthoritativeTeleportToPosition(position);
        }

        // SyncVar von NetworkTransform unterstützt nicht die teleport methode. deshalb hier ein wrapper
        [ClientRpc]
        public void ClientTeleportToPosition(Vector2 pos)
        {
            if (!hasAuthority) return;
            AuthoritativeTeleportToPosition(pos);
        }

        /// <summary>
        /// Without a NetworkTransform the position is set locally and relayed. A client sends a
        /// Command to the server, and the server sends an RPC to the other clients, skipping the
        /// owner because it has already moved. With a NetworkTransform its teleport is used
        /// instead, through a Command when called from a client.
        /// </summary>
        private void AuthoritativeTeleportToPosition(Vector2 position)
        {
            if (!hasAuthority) throw new Exception($"{name} tried to teleport without authority.");
            if (!_networkTransform)
            {
                transform.position = position;
                if (!isServer)
                    Cmd_SetTransformPosition(position);
                else
                    RPC_SetTransformPosition(position);
                return;
            }
        
            if(!isServer)
                _networkTransform.CmdServerTeleport(position);
            else
                _networkTransform.ServerTeleport(position);
        }

        
        [Command]
        private void Cmd_SetTransformPosition(Vector2 newPos)
        {
            transform.position = newPos;
        }
        [ClientRpc(includeOwner = false)]
        private void RPC_SetTransformPosition(Vector2 newPos)
        {
            transform.position = newPos;
        }
        
        #endregion
        
        #region TICK/REGISTER STUFF

        public void RegisterTimeObject() => TimeManager.RegisterTimeObject(this);

        public void UnRegisterTimeObject()
        {
            // Skips unregistering when TimeManager.I is unset.
            if (!TimeManager.I) return;
            TimeManager.UnregisterTimeObject(this);
        }

        /// <summary>
        /// For players the desync and sync copies are refreshed along with the object itself. Other
        /// objects refresh only themselves.
        /// </summary>
        protected virtual void LocalOnTimeModeChanged()
        {
            if (GetIsPlayer())
            {
                TimeManager.UpdateTimeObjectState(this);
                if (_desyncCopy != null) TimeManager.UpdateTimeObjectState(_desyncCopy);
                if (_syncCopy != null) TimeManager.UpdateTimeObjectState(_syncCopy);
            }
            else
            {
                TimeManager.UpdateTimeObjectState(this);
            }
        }
        #endregion

        #region SyncVarReferenceHooks

        // Hooks or when called from OnStartClient or OnStartServer
        private void Hook_OnPresentObjNetIdChanged(uint oldId, uint newId)
        {
            // Does nothing until the object is spawned on at least one side.
            if (!isServer && !isClient) return;
            SetPresentObjReference(newId);
        }
        private void Hook_OnDesyncCopyNetIdChanged(uint oldId, uint newId)
        {
            if (!isServer && !isClient) return;
            SetDesyncCopyReference(newId);
        }

        private void Hook_OnSyncCopyNetIdChanged(uint oldId, uint newId)
        {
            if (!isServer && !isClient) return;
            SetSyncCopyReference(newId);
        }
        
        #endregion
        
        #region SyncVarReferenceSetter

        /// <summary>
        /// Leaves the reference unchanged when the id is not found.
        /// </summary>
        private void SetPresentObjReference(uint netId)
        {
            if(NetworkHelper.TryGetGameObjectFromID(netId, out var go))
                _presentObject = go.GetComponent<ITimeObject>();
        }
        
        /// <summary>
        /// Besides storing the copy, this points the copy back at this object as its present
        /// object. The copy's state is refreshed only when that back link actually changes, so
        /// repeated calls with the same id cause no extra updates. The cast requires the copy to be
        /// a TimeObjectTemplate.
        /// </summary>
        private void SetDesyncCopyReference(uint netId)
        {
            if(NetworkHelper.TryGetGameObjectFromID(netId, out var go))
            {
                _desyncCopy = go.GetComponent<ITimeObject>();
                var desyncCopy = (TimeObjectTemplate)_desyncCopy;
                var thisObj = this as ITimeObject;
                if (desyncCopy._presentObject != thisObj)
                {
                    desyncCopy._presentObject = thisObj;
                    TimeManager.UpdateTimeObjectState(_desyncCopy);
                }
            }
        }
        
        /// <summary>
        /// Same linking as SetDesyncCopyReference, applied to the sync copy.
        /// </summary>
        private void SetSyncCopyReference(uint netId)
        {
            if(NetworkHelper.TryGetGameObjectFromID(netId, out var go))
            {
                _syncCopy = go.GetComponent<ITimeObject>();
                var syncCopy = (TimeObjectTemplate)_syncCopy;
                var thisObj = this as ITimeObject;
                if (syncCopy._presentObject != thisObj)
                {
                    syncCopy._presentObject = thisObj;
                    TimeManager.UpdateTimeObjectState(_syncCopy);
                }
            }
        }
        #endregion

        
        /// <summary>
        /// Reapplies physics right away so the Rigidbody2D velocity reflects the new mode's time
        /// scale before the next FixedUpdate.
        /// </summary>
        public virtual void OnGlobalTimeModeChanged(TimeMode newTimeMode)
        {
            ApplyPhysicsData();
        }

        protected virtual void OnTimeScaleChanged(TimeMode timeMode) {}

        /// <summary>
        /// A copy first erases its present object. Then TimeManager erases this object from tick 0,
        /// and the desync copy's GameObject and this one are destroyed.
        /// </summary>
        public virtual void EraseExistence()
        {
            if (IsCopy)
            {
                _presentObject.EraseExistence();
            }
            
            Debug.Log(name + " erase existence");
            TimeManager.EraseExistence(this, fromTick: 0, new TimeActionArgs());
            Destroy(((MonoBehaviour)_desyncCopy).gameObject);
            Destroy(gameObject);
        }
        
        /// <summary>
        /// The subscription follows the enabled state, so disabled objects get no time-scale
        /// callbacks. OnTimeScaleChanged is empty here so subclasses can override it.
        /// </summary>
        protected virtual void OnEnable()
        {
            TimeManager.OnTimeScaleChanged += OnTimeScaleChanged;
        }
        protected virtual void OnDisable()
        {
            TimeManager.OnTimeScaleChanged -= OnTimeScaleChanged;
        }

        protected virtual void OnDestroy()
        {
            // OnDestroyed listeners run before the object is unregistered from TimeManager.
            OnDestroyed?.Invoke();
            UnRegisterTimeObject();
        }

        /// <summary>
        /// Returns the unscaled cached velocity, not the Rigidbody2D's scaled one.
        /// </summary>
        public Vector2 GetVelocity() => PhysicsData.Velocity;

        public Action<int> OnLayerChanged { get; set; }
        
        
        #region PHYSICS
        
        private void Hook_OnSynchedPhysicsDataChanged(PhysicsData oldPhysicsData, PhysicsData newPhysicsData)
        {
            // Because && binds before ||, the condition is isServer || (hasAuthority &&
            // !ClientAuthority). The server, and an owner without ClientAuthority, keep their own
            // value; every other peer copies it into the cache.
            if(isServer || hasAuthority && !ClientAuthority)
                return;
            
            SetPhysicsData(newPhysicsData);
        }

        protected PhysicsData PhysicsData => _cachedPhysicsData;

        [Server]
        public void InitPhysicsData(PhysicsData physicsData)
        {
            // Outside an active server the call only logs a warning and returns, leaving both the
            // cache and the SyncVar untouched.
            if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void Desynched.Time.TimeObjectTemplate::InitPhysicsData(Desynched.Network.PhysicsData)' called when server was not active"); return; }
            _cachedPhysicsData = physicsData;
            Network_synchedPhysicsData = physicsData;
        }
        
        /// <summary>
        /// Equal values return early, so nothing is resent. The cache is updated before the sync
        /// checks. Only an object with authority and with SyncPhysicData set sends anything. A
        /// client with ClientAuthority goes through Cmd_SetPhysicsData; otherwise the SyncVar is
        /// written directly.
        /// </summary>
        public void SetPhysicsData(PhysicsData physicsData)
        {
            if(_cachedPhysicsData == physicsData)
                return;

            _cachedPhysicsData = physicsData;

            if (!SyncPhysicData || !hasAuthority)
                return;

            if (!isServer && isClient && ClientAuthority)
                Cmd_SetPhysicsData(physicsData);
            else
                Network_synchedPhysicsData = physicsData;
        }

        /// <summary>
        /// The server takes the owner's value and writes the SyncVar, which carries it on to the
        /// other clients.
        /// </summary>
        [Command]
        private void Cmd_SetPhysicsData(PhysicsData physicsData) => InitPhysicsData(physicsData);

        /// <summary>
        /// For example, a cached velocity of (2,0) with a desync scale of 0.5 in Desynch mode gives
        /// a Rigidbody2D velocity of (1,0). Each Rigidbody2D property is written only when it
        /// differs.
        /// </summary>
        protected virtual void ApplyPhysicsData()
        {
            if(!_rb) return;

            if (PhysicsData.Simulated != _rb.simulated)
                _rb.simulated = PhysicsData.Simulated;
             
            
            var timeScale = CurrentTimeScale;
            var v = PhysicsData.Velocity * timeScale;
            if(_rb.velocity != v)
                _rb.velocity = v;
        }

        /// <summary>
        /// Both helpers rebuild the data from the cache with one field replaced, then pass it to
        /// SetPhysicsData so the change is cached and synced.
        /// </summary>
        protected void SetRigidbodySimulated(bool simulate)
        {
            SetPhysicsData(new PhysicsData { Simulated = simulate, Velocity = PhysicsData.Velocity });
        }
        
        protected void SetRigidbodyVelocity(Vector2 velocity)
        {
            SetPhysicsData(new PhysicsData { Simulated = PhysicsData.Simulated, Velocity = velocity });
        }
        #endregion
        
        
    }
}
