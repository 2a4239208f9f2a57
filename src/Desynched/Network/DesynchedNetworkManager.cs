using System;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror.Discovery;
using Desynched;
using Desynched.Menu;
using Desynched.Tools;
using Desynched.Player;

namespace Desynched.Network
{
    /// <summary>
    /// Mirror network manager that sends every scene load through DesynchedSceneManager, exposes
    /// the menu actions as statics on the singleton, and passes discovery results on as a static
    /// event.
    /// </summary>
    public class DesynchedNetworkManager : NetworkManager
    {
        private NetworkDiscovery          _networkDiscovery;

        public GameObject[] PersistentObjects;

        private bool _hasSpawnedPersistentObjects;

        public static event Action<ServerResponse> Client_OnServerFound;
        public static event Action                 OnBeforeClientChangeScene;
        public static event Action                 OnBeforeServerChangeScene;

        #region Menu Buttons

        /// <summary>
        /// Fresh GameData is set before the scene change, so players spawned in the new scene read
        /// the blank data and not the previous run's data.
        /// </summary>
        public static void StartNewGame()
        {
            //new game, so make a new blank data file
            GameStateManager.SetGameData(new GameData());
            //change scene to jail
            singleton.ServerChangeScene("Chapter_1_JAIL", true);
        }
        /// <summary>
        /// If the save cannot be read, nothing changes and the current scene stays loaded.
        /// </summary>
        public static void LoadGame()
        {
            if (SaveManager.Load(out GameData gameData))
            {
                GameStateManager.SetGameData(gameData);
                // The scene comes from the save, so a loaded game resumes in the scene it was
                // saved in.
                singleton.ServerChangeScene(gameData.CurrentSceneData.SceneName, true);
            }
            else
                UnityEngine.Debug.LogError("Unable to load last saveGame");
        }

        public static void StartHosting()
        {
            // Advertising starts only after the host is running, so a found server is already
            // listening when a client tries to connect.
            singleton.StartHost();
            ((DesynchedNetworkManager)singleton)._networkDiscovery.AdvertiseServer();
        }

        public static void Client_SetDiscovery(bool start)
        {
            if (start) ((DesynchedNetworkManager)singleton)._networkDiscovery.StartDiscovery();
            else ((DesynchedNetworkManager)singleton)._networkDiscovery.StopDiscovery();
        }

        public static void BroadcastDiscoveryRequest()
        {
            ((DesynchedNetworkManager)singleton)._networkDiscovery.BroadcastDiscoveryRequest();
        }

        public static void Quit()
        {
            // StopHost stops both the server and the client side, so the same call also ends a
            // guest's session.
            singleton.StopHost();
            ((DesynchedNetworkManager)singleton)._networkDiscovery.StopDiscovery();
        }

        #endregion

        #region Unity events

        /// <summary>
        /// Runs on both Server and Client
        /// Networking is NOT initialized when this fires
        /// </summary>
        public override void Awake()
        {
            // The manager object must carry a NetworkDiscovery component; without one this field
            // stays null and every discovery call below throws.
            TryGetComponent<NetworkDiscovery>(out _networkDiscovery);
            
            //get all the prefabs that are network objects
            foreach (var networkObjectPrefab in NetworkPrefabLoader.GetAllNetworkPrefabs())
                spawnPrefabs.Add((GameObject)networkObjectPrefab);
            //small persistent objects that we only want spawned once (Mirror will try to respawn them on scene change otherwise)
            foreach (var persistentObj in PersistentObjects)
                spawnPrefabs.Add(persistentObj);
            
            // With active discovery off, clients only send requests when BroadcastDiscoveryRequest
            // is called.
            _networkDiscovery.enableActiveDiscovery = false;
            // Results go out through a static event, so menus can subscribe without holding a
            // reference to the manager.
            _networkDiscovery.OnServerFound.AddListener(delegate(ServerResponse response) { Client_OnServerFound?.Invoke(response); });
            
            // base.Awake runs last, so the prefab list is complete before Mirror sets up the
            // singleton.
            base.Awake();
        }
        /// <summary>
        /// Runs on both Server and Client
        /// Networking is NOT initialized when this fires
        /// </summary>
        public override void Start()    => base.Start();
        /// <summary>
        /// Runs on both Server and Client
        /// </summary>
        public override void LateUpdate()   => base.LateUpdate();
        /// <summary>
        /// VIRTUAL
        /// Runs on both Server and Client
        /// </summary>
        public override void OnDestroy()    => base.OnDestroy();
        /// <summary>
        /// VIRTUAL.
        /// </summary>
        public override void ConfigureServerFrameRate()     => base.ConfigureServerFrameRate();
        /// <summary>
        /// VIRTUAL
        /// </summary>
        public override void OnApplicationQuit()    => base.OnApplicationQuit();
        
        #endregion

        #region Scene Management

        /// <summary>
        /// Server-only
        /// </summary>
        /// <param name="newSceneName"></param>
        /// <param name="loadScreen">UI to show during loading</param>
        public override void ServerChangeScene(string newSceneName, bool loadScreen = false)
        {
            // An empty name returns before any state is touched, so clients stay ready and
            // networkSceneName keeps the old scene.
            if (string.IsNullOrEmpty(newSceneName))
            {
                Debug.LogError("ServerChangeScene empty scene name");
                return;
            }
            
            // Clients are marked not ready before the scene name changes, so the server holds back
            // spawn and state traffic until each client has loaded and calls Ready again in
            // OnClientSceneChanged.
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;

            // Let server prepare for scene change
            OnServerChangeScene(newSceneName);

            // The scene is loaded through DesynchedSceneManager with the load screen flag, and the
            // transport is switched off only after that request is made.
            DesynchedSceneManager.LoadScene(newSceneName, loadScreen);
            // Suspend the server's transport while changing scenes
            Transport.activeTransport.enabled = false;

            // notify all clients about the new scene
            if (NetworkServer.active)
                NetworkServer.SendToAll(new SceneMessage { sceneName = newSceneName });
        }
        
        /// <summary>
        /// Only called on client when the server is changing scene
        /// </summary>
        /// <param name="newSceneName"></param>
        /// <param name="sceneOperation"></param>
        /// <param name="customHandling"></param>
        public override void ClientChangeScene(string newSceneName, SceneOperation sceneOperation = SceneOperation.Normal, bool customHandling = false)
        {
            if (string.IsNullOrEmpty(newSceneName))
            {
                Debug.LogError("ClientChangeScene empty scene name");
                return;
            }

            // Suspend the transport
            Transport.activeTransport.enabled = false;
            // Stored so the end of the load knows which kind of scene operation it is finishing.
            clientSceneOperation = sceneOperation;

            // Let client prepare for scene change
            OnClientChangeScene(newSceneName, sceneOperation, customHandling);

            // With custom handling the caller has already loaded the scene, so only the finishing
            // step runs here.
            if (customHandling)
            {
                FinishLoadScene();
                return;
            }

            switch (sceneOperation)
            {
                case SceneOperation.Normal:
                    DesynchedSceneManager.LoadScene(newSceneName, true);
                    break;
                case SceneOperation.LoadAdditive:
                    // Ensure additive scene is not already loaded on client by name or path
                    // since we don't know which was passed in the Scene message
                    if (!SceneManager.GetSceneByName(newSceneName).IsValid() && !SceneManager.GetSceneByPath(newSceneName).IsValid())
                        DesynchedSceneManager.LoadScene(newSceneName, true);
                    else
                    {
                        Debug.LogWarning("Scene " + newSceneName + " is already loaded");

                        // Re-enable the transport that we disabled before entering this switch
                        Transport.activeTransport.enabled = true;
                    }
                    break;
                case SceneOperation.UnloadAdditive:
                    // Ensure additive scene is actually loaded on client by name or path
                    // since we don't know which was passed in the Scene message
                    if (SceneManager.GetSceneByName(newSceneName).IsValid() || SceneManager.GetSceneByPath(newSceneName).IsValid())
                    {
                        loadingSceneAsync = SceneManager.UnloadSceneAsync(newSceneName, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
                        Debug.Log("Unloading scene: " + newSceneName);
                    }
                    else
                    {
                        Debug.LogWarning("Cannot unload " + newSceneName + " with UnloadAdditive operation");

                        // Re-enable the transport that we disabled before entering this switch
                        Transport.activeTransport.enabled = true;
                    }
                    break;
            }

            // Only a normal load replaces the tracked scene name; additive loads and unloads leave
            // it unchanged.
            if (sceneOperation == SceneOperation.Normal)
                networkSceneName = newSceneName;
        }
        
        /// <summary>
        /// Server-Only
        /// </summary>
        /// <param name="newSceneName"></param>
        public override void OnServerChangeScene(string newSceneName)
        {
            base.OnServerChangeScene(newSceneName);
            OnBeforeServerChangeScene?.Invoke();
        }

        public override void OnServerSceneChanged(string sceneName)
        {
        }

        /// <summary>
        /// Client-Only
        /// </summary>
        /// <param name="newSceneName"></param>
        /// <param name="sceneOperation"></param>
        /// <param name="customHandling"></param>
        public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
        {
            OnBeforeClientChangeScene?.Invoke();
        }

        public override void OnClientSceneChanged(NetworkConnection conn, bool connected = true)
        {
            if (connected)
            {
                // Ready is sent once per scene load, which lets the server resume sending to this
                // client.
                if (!NetworkClient.ready) NetworkClient.Ready();
            }
            else
            {
                Debug.Log("Not connected, calling SceneLoadFinished OnClientSceneChanged");
                // When not connected there is no server to wait for, so the load is reported as
                // finished straight away.
                DesynchedSceneManager.SceneLoadFinished("");
            }
            if (PlayerController.LocalPlayerExists)
            {
                Debug.Log("Local player exists, calling SceneLoadFinished OnClientSceneChanged");
                DesynchedSceneManager.SceneLoadFinished("");
            }
        }

        #endregion

        #region Client System Callbacks
        
        public override void OnClientConnect(NetworkConnection conn) => base.OnClientConnect(conn);
        public override void OnClientDisconnect(NetworkConnection conn) => base.OnClientDisconnect(conn);
        /// <summary>
        /// Left empty, so the client does nothing when the server marks it not ready.
        /// </summary>
        public override void OnClientNotReady(NetworkConnection conn) { }

        #endregion

        #region Server System Callbacks

        public override void OnServerConnect(NetworkConnection conn)
        {
            base.OnServerConnect(conn);
        }

        /// <summary>
        /// A player is setting ready to start
        /// </summary>
        /// <param name="conn"></param>
        public override void OnServerReady(NetworkConnection conn)
        {
            base.OnServerReady(conn);
            //if theres no player controller, try to add one now
            if(conn.identity == null)
            {
                //tldr: on server (not host) disconnect, a new client can connect, but wont spawn a playerobject
                //this fixes that
                if (LevelManager.Exists && conn.isReady)
                {
                    Debug.Log("Ready with no PlayerObject, LevelManager exists, adding player");
                    OnServerAddPlayer(conn);
                }
                return;
            }
        }

        /// <summary>
        /// Player controller is added to level
        /// </summary>
        /// <param name="conn"></param>
        public override void OnServerAddPlayer(NetworkConnection conn)
        {
            // Spawn the PlayerController prefab
            GameObject playerGO = Instantiate(playerPrefab);
            var playerController = playerGO.GetComponent<PlayerController>();

            // Figure out host vs. client
            bool isHost = (numPlayers == 0);
            string role = isHost ? "host" : "client";

            // Name before spawning
            playerGO.name = $"Player{numPlayers + 1}({role})";

            // Now spawn (after naming)
            NetworkServer.AddPlayerForConnection(conn, playerGO);

            // Assign networkId
            playerController.NetworkPlayerId = numPlayers;
            
            PlayerManager.RegisterPlayer(playerController, playerController.PlayerId);

            // Load PlayerData and place it at the spawn position
            PlayerData localPlrData = GameStateManager.GetPlayerData(isHost);
            // The level's spawn point overwrites the saved position before Initialize, so each
            // role starts at its spawn point in the level.
            Vector2 spawnPos       = LevelManager.GetPlayerSpawnPosition(isHost);
            localPlrData.Position_X = spawnPos.x;
            localPlrData.Position_Y = spawnPos.y;

            // Initialize the PlayerController
            playerController.Initialize(isHost, GameStateManager.GetPlayerData(isHost));
            
            PlayerManager.RegisterPlayer(playerController, playerController.PlayerId);
        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            base.OnServerDisconnect(conn);
        }

        #endregion

        #region Start & Stop Callbacks

        public override void OnStartHost()
        {
            
        }

        public override void OnStartServer()
        {
            //mirror will respawn any objects that have networkObject components that are in the scene its switching to
            //this spawns PersistentObjects once
            if (_hasSpawnedPersistentObjects)
                return;
            // Parented under the manager and spawned with no owner connection.
            foreach (var persistentObj in PersistentObjects)
                NetworkServer.Spawn(Instantiate(persistentObj, transform), null);
            _hasSpawnedPersistentObjects = true;
        }

        public override void OnStartClient() { }

        public override void OnStopHost()
        {
        }

        // Called on the server when it stops
        public override void OnStopServer() => _hasSpawnedPersistentObjects = false;

        // Called on the client when it stops
        public override void OnStopClient() { }

        #endregion
    }
}
