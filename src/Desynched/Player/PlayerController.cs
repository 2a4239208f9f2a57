/*
 * Binds a networked player connection to its pawn. On the server, Initialize spawns the pawn and
 * any saved weapon, then pushes the references to clients through RPCs that the host skips because
 * it has already applied them locally. The owning client reads keyboard and mouse each frame,
 * forwards movement and aim to the pawn, and sends bullet time and time jump requests to the
 * server as commands. The server owns the time power meter: it refills and drains it in
 * FixedUpdate and spends it on jumps, while clients see it through a synced field whose hook
 * redraws the time bar. Static fields expose the local and remote controllers and each player's
 * time mode to other code.
 */
using Desynched.Controller;
using Desynched.Cam;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using Desynched.Player.Abilities;
using Desynched.Network;
using Desynched.Time;
using Desynched.Inputs;
using Desynched.Audio;

namespace Desynched.Player
{
    public class PlayerController : PawnController
    {
        [SyncVar]
        public int PlayerId = -1;
        /// <summary>
        /// Assigning through this property marks dirty bit 0 so Mirror sends the new id; writing
        /// PlayerId directly does not mark it.
        /// </summary>
        public int NetworkPlayerId { get => PlayerId; set => GeneratedSyncVarSetter(value, ref PlayerId, 1UL << 0, null); }
        [SerializeField] GameObject Player1Prefab;
        [SerializeField] GameObject Player2Prefab;
        [SyncVar] public PlayerData _LocalPlayerData;
        /// <summary>
        /// Set in OnStartLocalPlayer to the controller this client owns.
        /// </summary>
        public static PlayerController LocalPlayerContr;
        private static PlayerController _RemotePlayerController;
        /// <summary>
        /// Looked up from PlayerManager on first read and then cached. A destroyed controller
        /// compares equal to null under Unity's rules, which triggers a fresh lookup.
        /// </summary>
        public static PlayerController RemotePlayerContr { get
        {
            if (_RemotePlayerController == null)
            {
                _RemotePlayerController = PlayerManager.GetRemotePlayerController();
            }
            return _RemotePlayerController;
        }}
        
        /// <summary>
        /// Each player's last known time mode. Initialize reads these when that player's pawn is
        /// spawned.
        /// </summary>
        public static Desynched.Time.TimeMode P1TimeMode;
        public static Desynched.Time.TimeMode P2TimeMode;

        /// <summary>
        /// Returns the local controller if its id is 1. Otherwise it falls back to the remote
        /// controller when one with a pawn exists, and the remote one's id is not checked. Player2
        /// does the same for id 2.
        /// </summary>
        public static PlayerController Player1
        {
            get
            {
                if (LocalPlayerExists && LocalPlayerContr.PlayerId == 1)
                {
                    return LocalPlayerContr;
                }

                if (RemotePlayerExists)
                {
                    return RemotePlayerContr;
                }

                return null;
            }
        }
        public static PlayerController Player2
        {
            get
            {
                if (LocalPlayerExists && LocalPlayerContr.PlayerId == 2)
                {
                    return LocalPlayerContr;
                }

                if (RemotePlayerExists)
                {
                    return RemotePlayerContr;
                }

                return null;
            }
        }
        /// <summary>
        /// Both checks also require a pawn reference, so a controller whose pawn has not arrived
        /// yet counts as absent.
        /// </summary>
        public static bool LocalPlayerExists => LocalPlayerContr != null && LocalPlayerContr.Pawn != null;
        public static bool RemotePlayerExists => RemotePlayerContr != null && RemotePlayerContr.Pawn != null;
        PlayerInputs playerInputs;
        Vector2 _mouseWorldPos;
        Vector2 _mouseDirection;
        /// <summary>
        /// Synced from the server. On the server itself, the TimePowerCurrent setter already
        /// refreshes the bar, so the hook's UI work is meant for the owning pure client.
        /// </summary>
        [SyncVar(hook = nameof(Hook_TimePower))]
        int _timePowerCurrent;
        /// <summary>
        /// Server code writes through this property. On the owning host it also refreshes the time
        /// bar as a fraction of TimePowerMax, e.g. 300 of 600 shows half.
        /// </summary>
        public int TimePowerCurrent
        {
            get => _timePowerCurrent;
            set
            {
                if (value == _timePowerCurrent)
                {
                    _timePowerCurrent = value;
                    return;
                }

                _timePowerCurrent = value;
                if (isLocalPlayer) 
                    PlayerUI.UpdateTimeBar((float)_timePowerCurrent / (float)TimePowerMax);
            }
        }
        /// <summary>
        /// Upper bound for the meter. FixedUpdate clamps to 0..TimePowerMax, and this value is also
        /// the divisor of the bar fraction.
        /// </summary>
        public int TimePowerMax = 600;
        /// <summary>
        /// Server-side flag holding the last result of ServerBulletTime; FixedUpdate drains power
        /// while it is true.
        /// </summary>
        public bool BulletTimeEnabled;

        /// <summary>
        /// Returns early on the server, before network spawn completes and for other players'
        /// controllers. It then redraws from the value already written into _timePowerCurrent.
        /// </summary>
        private void Hook_TimePower(int oldAmount, int newAmount)
        {
            if (isServer) return;

            if (networkSpawned == false) return;

            if (isLocalPlayer == false) return;
            PlayerUI.UpdateTimeBar((float)_timePowerCurrent / (float)TimePowerMax);
        }

        
        /// <summary>
        /// Returns true while the pawn is alive. For a dead pawn it returns true only if whole
        /// jumps covering the ticks since death fit in the meter. With power 400 and death 200
        /// ticks ago: 200 does not exceed 400, jumps = 1 + 200 / 150 = 2, and 2 × 150 = 300 ≤ 400,
        /// so true. With power 250 the same death needs 300, so false. Integer division adds a jump
        /// at exact multiples, so 150 ticks needs 2 jumps.
        /// </summary>
        public bool CanSaveItSelfWithTimeJump()
        {
            if (Pawn == null) return false;

            if (Pawn.IsAlive == true) return true;

            else
            {
                int tickRange = Pawn.CurrentTick - Pawn.TimeObjectTickData.tickDiedAt;
                
                Debug.Log($"can save himself? tickRange: {tickRange}");
                if (tickRange > TimePowerCurrent)
                {
                    return false;
                }

                int jumpsRequired = 1 + tickRange / TimeJump.TicksJumpedBackPerUse;
                
                Debug.Log($"jumps required? {jumpsRequired}");

                Debug.Log($"power required? {jumpsRequired * TimeJump.TicksJumpedBackPerUse}, current: {TimePowerCurrent}");
                return jumpsRequired * TimeJump.TicksJumpedBackPerUse <= TimePowerCurrent;
            }
        }

        /// <summary>
        /// A client routes the request through a command so the server decides; the host calls the
        /// server path directly.
        /// </summary>
        void BulletTime(bool enable)
        {
            if (!isServer)
            {
                CmdBulletTime(enable);
                return;
            }

            ServerBulletTime(enable);
        }

        [Command]
        void CmdBulletTime(bool enable)
        {
            ServerBulletTime(enable);
        }

        /// <summary>
        /// Enabling fails with an empty meter, so enable=true at 0 power leaves bullet time off.
        /// The resulting state, not the requested one, goes to TimeManager with the owner's
        /// connection.
        /// </summary>
        public void ServerBulletTime(bool enable)
        {
            bool hasEnoughTimePower = TimePowerCurrent > 0;

            BulletTimeEnabled = enable && hasEnoughTimePower;
            TimeManager.PlayerBulletTime(connectionToClient, this.hasAuthority, enable && hasEnoughTimePower);
        }

        /// <summary>
        /// Checks the client's view of the meter first. It then plays the transition and sound
        /// locally before the request reaches the server, so these effects run even if the server's
        /// own check refuses the jump.
        /// </summary>
        void TimeJumpBack()
        {
            if (TimePowerCurrent < TimeJump.TicksJumpedBackPerUse) return;

            ScreenRender.StartTimeJumpTransition();
            AudioManager.PlaySound("timejump");
            if (!isServer)
            {
                CmdTimeJumpBack();
                return;
            }

            ServerTimeJumpBack();
        }

        [Command]
        void CmdTimeJumpBack()
        {
            // The server checks the client's meter against its own, as TimeJumpBack does.
            if (TimePowerCurrent < TimeJump.TicksJumpedBackPerUse) return;
            ServerTimeJumpBack();
        }

        /// <summary>
        /// Requests TicksJumpedBackPerUse ticks but subtracts the count PlayerJumpToPast returns,
        /// so the meter drops by what the call reports.
        /// </summary>
        [Server]
        void ServerTimeJumpBack()
        {
            int ticksJumpedBack = Desynched.Time.TimeManager.PlayerJumpToPast(connectionToClient, this.hasAuthority, TimeJump.TicksJumpedBackPerUse);
            TimePowerCurrent -= ticksJumpedBack;
        }

        /// <summary>
        /// Toggles between Synch and Desynch based on the pawn's current mode, so two calls return
        /// to the starting mode. Pawn must be set.
        /// </summary>
        [Server]
        public void ServerChangeDesync()
        {
            Desynched.Time.TimeMode switchTo = (Pawn.GetTimeMode() == Desynched.Time.TimeMode.Synch) ? Desynched.Time.TimeMode.Desynch : Desynched.Time.TimeMode.Synch;
            Desynched.Time.TimeManager.PlayerTimeModeChange(connectionToClient, this.hasAuthority, switchTo);
        }

        /// <summary>
        /// Server-only setup for a joining player. It needs the controller's client connection,
        /// because the pawn and weapon are spawned with that connection's authority and the pawn
        /// name comes from its identity.
        /// </summary>
        [Server]
        public void Initialize(bool isPlayer1, PlayerData playerData)
        {
            // spawn pawn
            {
                _LocalPlayerData = playerData;
                GameObject prefab = isPlayer1 ? Player1Prefab : Player2Prefab;
                GameObject go = Instantiate(prefab, new Vector2(playerData.Position_X, playerData.Position_Y), Quaternion.identity);
                // Keeps only the text before the first space of the identity's string form, giving
                // a name of Pawn_ followed by that token.
                string id = connectionToClient.identity.ToString();
                id = id.Split(' ')[0];
                go.name = "Pawn_" + id;
                Units.PlayerPawn playerPawn = go.GetComponent<Units.PlayerPawn>();
                
                Pawn = playerPawn;

                Pawn.PawnController = this;
                Pawn.Prefab = prefab;
                PawnTimeObject = Pawn;
                Pawn.IsActive = true;

                playerPawn.IsPlayer1 = isPlayer1;
                
                var playerHealth = playerPawn.GetComponent<Health.PlayerHealth>();
                playerHealth.Initialize(playerPawn, playerData);
                
                // Spawned with the client's connection so that client gets authority over its
                // pawn.
                NetworkServer.Spawn(go, netIdentity.connectionToClient);
                
                // The death flag is passed straight to LevelManager together with this pawn.
                Pawn.OnDeath += (bool died) => LevelManager.OnPlayerDeath(playerPawn, died);

                Pawn.OnWeaponEquip += ServerOnPawnWeaponEquip;
                Pawn.OnWeaponUnequip += ServerOnPawnWeaponUnequip;

                // The server applies the references directly. The RPC below repeats this on
                // clients, and RPCUpdatePawnReference returns early on the host so it is not
                // applied twice.
                Local_UpdatePawnReference(go);

                RPCUpdatePawnReference(go);
            }

            // Change transition just in case it changed when the player joined
            if(isPlayer1 && P1TimeMode != TimeMode.Synch)
            {
                // If the global TimeManager is in Synch, the stored mode is reset instead of
                // applied. Otherwise ServerChangeDesync toggles the new pawn's mode.
                if (Desynched.Time.TimeManager.TimeMode == TimeMode.Synch)
                {
                    Debug.Log($"in P1TimeMode != Synched and TimeManager.TimeMode is still Synched");
                    P1TimeMode = TimeMode.Synch;
                }
                else
                {
                    ServerChangeDesync();
                }
            }
            else if(!isPlayer1 && P2TimeMode != TimeMode.Synch)
            {
                if(Desynched.Time.TimeManager.TimeMode == TimeMode.Synch)
                {
                    Debug.Log($"in P2TimeMode != Synched and TimeManager.TimeMode is still Synched");
                    P2TimeMode = TimeMode.Synch;
                }
                else
                {
                    ServerChangeDesync();
                }
            }

            // An empty name means no weapon, the same empty string ServerOnPawnWeaponUnequip
            // passes on unequip.
            if (!string.IsNullOrEmpty(playerData.EquippedWeapon))
            {
                // The name selects a prefab under the Resources folder NetworkPrefabs/Weapons.
                var prefab = Resources.Load<GameObject>("NetworkPrefabs/Weapons/" + playerData.EquippedWeapon);
                GameObject weapon = Instantiate(prefab);

                NetworkServer.Spawn(weapon, netIdentity.connectionToClient);

                Local_UpdateWeaponReference(weapon);
                RPC_UpdateWeaponReference(weapon);
            }
        }

        [TargetRpc]
        public void PlayerOnReady(NetworkConnection conn)
        {
            OnSceneChanged();
        }

        /// <summary>
        /// Does nothing until a pawn reference exists; Local_UpdatePawnReference reports the scene
        /// load itself when the pawn arrives later.
        /// </summary>
        private void OnSceneChanged()
        {
            if (!Pawn) return;
            DesynchedSceneManager.SceneLoadFinished("");
            
        }

        public override void OnStartLocalPlayer()
        {
            // InputManager.Inputs is enabled too because Update reads movement from it, while this
            // controller's own inputs carry the action buttons.
            playerInputs = new PlayerInputs();
            InputManager.Inputs.Enable();
            playerInputs.Enable();
            // These handlers read Pawn when they fire, so input arriving before the pawn reference
            // is set will dereference null. They are on this controller's own inputs, which its
            // OnDisable turns off, so a destroyed controller's handlers no longer fire.
            playerInputs.Gameplay.PrimaryAction.performed += x => Pawn.PrimaryActionInput(true);
            playerInputs.Gameplay.PrimaryAction.canceled += x => Pawn.PrimaryActionInput(false);
            playerInputs.Gameplay.SecondaryAction.performed += x => Pawn.SecondaryActionInput(true);
            playerInputs.Gameplay.SecondaryAction.canceled += x => Pawn.SecondaryActionInput(false);
            playerInputs.Gameplay.TertiaryAction.performed += x => Pawn.TertiaryActionInput(true);
            playerInputs.Gameplay.TertiaryAction.canceled += x => Pawn.TertiaryActionInput(false);
            playerInputs.Gameplay.Interact.performed += x => Pawn.InteractionInput(true);
            playerInputs.Gameplay.Interact.canceled += x => Pawn.InteractionInput(false);
            LocalPlayerContr = this;
            PlayerUI.SetUIElementsActive(true, _LocalPlayerData);
            // Draws the bar right away from the current synced value instead of waiting for the
            // next change to fire the hook.
            PlayerUI.UpdateTimeBar((float)TimePowerCurrent / TimePowerMax);
        }

        /// <summary>
        /// Pure clients resolve the pawn from PawnNetID if it was already set when this controller
        /// arrived; the host got the reference in Initialize.
        /// </summary>
        public override void OnStartClient()
        {
            if (isServer)
            {
                return;
            }

            if (PawnNetID > 0)
            {
                Pawn = NetworkIdentity.spawned[PawnNetID].GetComponent<Units.PlayerPawn>();
            }
        }

        [ClientRpc]
        public void RPCUpdatePawnReference(GameObject newRef)
        {
            if (isServer)
            {
                return;
            }

            Local_UpdatePawnReference(newRef);
        }
        
        /// <summary>
        /// Shared by server and clients: it registers the pawn with PlayerManager and records its
        /// net id and time object. Only the owning side also points the camera at it, hooks recoil
        /// handling to weapon changes and reports the scene load as finished.
        /// </summary>
        private void Local_UpdatePawnReference(GameObject newRef)
        {
            Pawn = newRef.GetComponent<Units.Pawn>();
            PlayerManager.RegisterPlayerPawn(this, Pawn as Units.PlayerPawn);
            PawnNetID = Pawn.netId;
            PawnTimeObject = Pawn;

            if (isLocalPlayer)
            {
                MainCamera.I.Target = Pawn.transform;

                Pawn.OnWeaponEquip += LocalOnPawnWeaponEquip;
                Pawn.OnWeaponUnequip += LocalOnPawnWeaponUnequip;
                
                DesynchedSceneManager.SceneLoadFinished("");
            }
        }

        /// <summary>
        /// Server-only meter update per physics step. It adds 1 while the meter is below max, the
        /// pawn is alive and the pawn is on the reference tick, and subtracts 1 while bullet time
        /// is on. With both active the net change is 0. Bullet time alone from 600 lasts 600 steps,
        /// then it is switched off here.
        /// </summary>
        private void FixedUpdate()
        {
            if (isServer)
            {
                int powerRateChange = 0;

                // Refill requires the pawn's tick to equal TimeManager.referenceTick, so a pawn
                // whose timeline is off that tick gains nothing.
                if (TimePowerCurrent < TimePowerMax && PawnTimeObject != null && PawnTimeObject.CurrentTick == TimeManager.referenceTick && Pawn.IsAlive)
                {
                    powerRateChange++;
                }

                if (BulletTimeEnabled)
                {
                    powerRateChange--;
                }

                TimePowerCurrent = Mathf.Clamp(TimePowerCurrent + powerRateChange, 0, TimePowerMax);

                if (BulletTimeEnabled && TimePowerCurrent == 0)
                {
                    ServerBulletTime(false);
                }
            }
        }

        /// <summary>
        /// Runs only on the owning client with a pawn. Movement and aim go to the pawn every frame,
        /// and keys act only on their press or release frame.
        /// </summary>
        private void Update()
        {
            if (isLocalPlayer == false || Pawn == null)
            {
                return;
            }

            Pawn.MovementInput(InputManager.Inputs.Gameplay.MovementInput.ReadValue<Vector2>());
            _mouseWorldPos = MainCamera.cam.ScreenToWorldPoint(Mouse.current.position.ReadValue());
            // Normalized direction from pawn to cursor; Unity gives a zero vector when the cursor
            // sits on the pawn's position.
            _mouseDirection = (_mouseWorldPos - (Vector2)Pawn.transform.position).normalized;
            
            Pawn.AimInput(_mouseDirection, _mouseWorldPos, true);
            MainCamera.AimInput(_mouseWorldPos);

            if (Input.GetKeyDown(KeyCode.Space))
            {
                BulletTime(true);
            }

            // Releasing Space asks to end bullet time, which the server may already have ended
            // when power ran out.
            if (Input.GetKeyUp(KeyCode.Space))
            {
                BulletTime(false);
            }
            
            if (Input.GetKeyDown(KeyCode.Q))
            {
                // Uses the same threshold as TimeJumpBack's own check; falling short shows UI
                // feedback instead.
                if (TimePowerCurrent >= TimeJump.TicksJumpedBackPerUse)
                {
                    TimeJumpBack();
                }
                else
                {
                    PlayerUI.OnNotEnoughTimePower();
                }
            }
            
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Menu.PauseMenu.Toggle();
            }
        }

        /// <summary>
        /// Local only: recoil from an equipped gun is passed to the camera, and unequip removes the
        /// same handler so a dropped gun no longer moves the view.
        /// </summary>
        private void LocalOnPawnWeaponEquip(Weapons.Weapon_Base weapon)
        {
            if (weapon is Weapons.Gun_Base gun)
            {
                gun.OnRecoil += OnRecoil;
            }
        }
        
        private void LocalOnPawnWeaponUnequip(Weapons.Weapon_Base weapon)
        {
            if (weapon is Weapons.Gun_Base gun)
            {
                gun.OnRecoil -= OnRecoil;
            }
        }

        void OnRecoil(Vector2 recoil, Cam.MainCamera.Noise noise)
        {
            MainCamera.AddRecoil(recoil, noise);
        }

        /// <summary>
        /// Stores the weapon's prefab name for this player slot in GameStateManager; unequip stores
        /// an empty string.
        /// </summary>
        private void ServerOnPawnWeaponEquip(Weapons.Weapon_Base weapon)
        {
            GameStateManager.UpdatePlayerWeapon((Pawn as Units.PlayerPawn).IsPlayer1, weapon.PrefabName);
        }

        private void ServerOnPawnWeaponUnequip(Weapons.Weapon_Base weapon)
        {
            GameStateManager.UpdatePlayerWeapon((Pawn as Units.PlayerPawn).IsPlayer1, "");
        }

        [ClientRpc]
        void RPC_UpdateWeaponReference(GameObject newRef)
        {
            if (isServer)
            {
                return;
            }

            Local_UpdateWeaponReference(newRef);
        }

        /// <summary>
        /// Hands the spawned weapon object to the pawn. Pawn must already be set, and Initialize
        /// does that before it reaches this call.
        /// </summary>
        public void Local_UpdateWeaponReference(GameObject newRef)
        {
            Pawn.LocalEquipWeapon(newRef);
        }

        /// <summary>
        /// playerInputs stays null until OnStartLocalPlayer, so an enable before local start does
        /// nothing.
        /// </summary>
        private void OnEnable()
        {
            if (isLocalPlayer == false || playerInputs == null)
            {
                return;
            }
            playerInputs.Enable();
        }

        private void OnDisable()
        {
            if (isLocalPlayer == false || playerInputs == null)
            {
                return;
            }
            playerInputs.Disable();
        }

        /// <summary>
        /// On the server, a controller without authority has its pawn reference cleared before the
        /// game-over check. Active bullet time is switched off so TimeManager receives the off
        /// state.
        /// </summary>
        private void OnDestroy()
        {
            PlayerManager.UnRegisterPlayer(this);

            if (isServer && NetworkServer.active)
            {
                if (LevelManager.Exists && !hasAuthority)
                {
                    Pawn = null;
                    LevelManager.CheckGameOverCondition();
                }
                
                if (BulletTimeEnabled)
                {
                    ServerBulletTime(false);
                }
            }
            
            if (isLocalPlayer)
            {
                PlayerUI.SetUIElementsActive(false, _LocalPlayerData);
            }
        }
    }

}
