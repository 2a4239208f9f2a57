// Replaces Mirror: NetworkManager (host/server/client start and stop, the scene-change, ready and
// add-player flow, and the callbacks the game overrides) and the reset of Mirror's statics.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        enum Mode { Offline, ServerOnly, ClientOnly, Host }

        public static NetworkManager singleton { get; internal set; }
        public static string networkSceneName { get; protected set; } = "";
        /// <summary>The scene load in progress; LateUpdate finishes the scene change once it is done.</summary>
        public static AsyncOperation loadingSceneAsync;

        public bool dontDestroyOnLoad = true;
        public string offlineScene = "";
        public string networkAddress = "localhost";
        public Transport transport;
        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public List<GameObject> spawnPrefabs = new();

        protected SceneOperation clientSceneOperation = SceneOperation.Normal;
        Mode _mode;

        /// <summary>Connections that have a player object.</summary>
        public int numPlayers => NetworkServer.connections.Count(kv => kv.Value.identity != null);

        #region Unity events

        public virtual void Awake()
        {
            if (!InitializeSingleton()) return;
            // No scene reload if the client's connection fails.
            networkSceneName = offlineScene;
        }

        bool InitializeSingleton()
        {
            if (singleton != null && singleton == this) return true;
            if (dontDestroyOnLoad)
            {
                if (singleton != null)
                {
                    Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will be destroyed.");
                    Destroy(gameObject);
                    return false;
                }
                singleton = this;
                transform.SetParent(null);
                DontDestroyOnLoad(gameObject);
            }
            else singleton = this;

            if (transport == null) transport = GetComponent<Transport>();
            if (transport == null) Debug.LogError("No Transport on Network Manager...add a transport and assign it.");
            Transport.activeTransport = transport;
            SceneManager.sceneLoaded += OnSceneLoaded;
            return true;
        }

        /// <summary>
        /// As Mirror does after an additive load, the server spawns the new scene's objects at once.
        /// The network scene becomes the active scene, so what is created from now on lands in it.
        /// </summary>
        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (singleton != this || mode != LoadSceneMode.Additive) return;
            if (scene.name == networkSceneName) SceneManager.SetActiveScene(scene);
            if (NetworkServer.active) NetworkServer.SpawnObjects();
        }

        /// <summary>
        /// The body is empty in this stub; Mirror's Start starts the server by itself in a headless
        /// or server build when its auto-start option is on.
        /// </summary>
        public virtual void Start() { }

        public virtual void LateUpdate()
        {
            NetworkClient.Update();
            UpdateScene();
        }

        void UpdateScene()
        {
            if (loadingSceneAsync == null || !loadingSceneAsync.isDone) return;
            loadingSceneAsync = null;
            FinishLoadScene();
        }

        public virtual void OnDestroy() { }

        public virtual void OnApplicationQuit()
        {
            if (NetworkClient.isConnected) StopClient();
            if (NetworkServer.active) StopServer();
        }

        /// <summary>
        /// The body is empty in this stub; Mirror's version sets Application.targetFrameRate to the
        /// server tick rate in a server build.
        /// </summary>
        public virtual void ConfigureServerFrameRate() { }

        #endregion

        #region start and stop

        void ListenServer()
        {
            ConfigureServerFrameRate();
            NetworkServer.OnConnectedEvent = OnServerConnectInternal;
            NetworkServer.OnDisconnectedEvent = OnServerDisconnect;
            NetworkServer.RegisterHandler<ReadyMessage>((conn, _) => OnServerReady(conn));
            NetworkServer.RegisterHandler<AddPlayerMessage>((conn, _) => OnServerAddPlayerInternal(conn));
            NetworkServer.Listen();
        }

        void RegisterClientMessages()
        {
            NetworkClient.OnConnectedEvent = OnClientConnect;
            NetworkClient.OnDisconnectedEvent = OnClientDisconnectInternal;
            NetworkClient.RegisterHandler<NotReadyMessage>((conn, _) => { NetworkClient.ready = false; OnClientNotReady(conn); });
            NetworkClient.RegisterHandler<SceneMessage>((_, msg) =>
            {
                if (NetworkClient.isConnected && !NetworkServer.active) ClientChangeScene(msg.sceneName, msg.sceneOperation, msg.customHandling);
            });
        }

        bool AlreadyStarted()
        {
            if (!NetworkServer.active && !NetworkClient.active) return false;
            Debug.LogWarning("Server or Client already started.");
            return true;
        }

        /// <summary>Server and local client in this process; messages between them are delivered at once.</summary>
        public void StartHost()
        {
            if (AlreadyStarted()) return;
            _mode = Mode.Host;
            ListenServer();
            NetworkClient.ConnectHost();
            RegisterClientMessages();
            OnStartServer();
            NetworkServer.SpawnObjects();
            OnStartHost();
            OnStartClient();
            NetworkClient.ConnectLocalServer();
        }

        public void StartClient()
        {
            if (string.IsNullOrEmpty(networkAddress)) { Debug.LogError("Must set the Network Address field in the manager"); return; }
            StartClient(transport => transport.ClientConnect(networkAddress));
        }

        public void StartClient(Uri uri)
        {
            networkAddress = uri.Host;
            StartClient(transport => transport.ClientConnect(uri));
        }

        void StartClient(Action<Transport> connect)
        {
            if (AlreadyStarted()) return;
            _mode = Mode.ClientOnly;
            RegisterClientMessages();
            NetworkClient.Connect(connect);
            OnStartClient();
        }

        public void StopHost()
        {
            OnStopHost();
            StopClient();
            StopServer();
        }

        /// <summary>Stops the server; its objects are unspawned, then the offline scene is loaded if set.</summary>
        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            NetworkServer.Shutdown();
            _mode = Mode.Offline;
            networkSceneName = "";
            if (!string.IsNullOrEmpty(offlineScene)) ClientChangeScene(offlineScene, SceneOperation.Normal);
        }

        public void StopClient()
        {
            if (_mode == Mode.Offline || _mode == Mode.ServerOnly) return;
            OnStopClient();
            NetworkClient.Shutdown();
            if (_mode == Mode.ClientOnly)
            {
                _mode = Mode.Offline;
                if (!string.IsNullOrEmpty(offlineScene) && SceneManager.GetActiveScene().name != offlineScene && loadingSceneAsync == null)
                {
                    networkSceneName = "";
                    ClientChangeScene(offlineScene, SceneOperation.Normal);
                }
            }
        }

        #endregion

        #region scenes

        public virtual void ServerChangeScene(string newSceneName, bool loadScreen = false)
        {
            if (string.IsNullOrEmpty(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;
            OnServerChangeScene(newSceneName);
            Transport.activeTransport.enabled = false;
            loadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
            if (NetworkServer.active) NetworkServer.SendToAll(new SceneMessage { sceneName = newSceneName });
        }

        public virtual void ClientChangeScene(string newSceneName, SceneOperation sceneOperation = SceneOperation.Normal, bool customHandling = false)
        {
            if (string.IsNullOrEmpty(newSceneName)) { Debug.LogError("ClientChangeScene empty scene name"); return; }
            Transport.activeTransport.enabled = false;
            clientSceneOperation = sceneOperation;
            OnClientChangeScene(newSceneName, sceneOperation, customHandling);
            // With custom handling, this stub finishes the scene change at once. Mirror returns
            // here instead: the custom handler assigns loadingSceneAsync, and UpdateScene finishes
            // the change once that load is done.
            if (customHandling) { FinishLoadScene(); return; }
            loadingSceneAsync = sceneOperation switch
            {
                SceneOperation.LoadAdditive => SceneManager.LoadSceneAsync(newSceneName, LoadSceneMode.Additive),
                SceneOperation.UnloadAdditive => SceneManager.UnloadSceneAsync(newSceneName),
                _ => SceneManager.LoadSceneAsync(newSceneName),
            };
            if (sceneOperation == SceneOperation.Normal) networkSceneName = newSceneName;
        }

        /// <summary>
        /// Ends a scene change: the transport runs again, the network scene becomes the active one, the
        /// server spawns its scene objects, and the scene-changed callbacks run.
        /// </summary>
        protected void FinishLoadScene()
        {
            if (Transport.activeTransport != null) Transport.activeTransport.enabled = true;
            var scene = SceneManager.GetSceneByName(networkSceneName);
            if (scene.IsValid()) SceneManager.SetActiveScene(scene);
            if (NetworkServer.active)
            {
                NetworkServer.SpawnObjects();
                OnServerSceneChanged(networkSceneName);
            }
            if (NetworkClient.isConnected) OnClientSceneChanged(NetworkClient.connection, true);
            else if (!NetworkServer.active) OnClientSceneChanged(null, false);
            clientSceneOperation = SceneOperation.Normal;
        }

        #endregion

        #region server callbacks

        void OnServerConnectInternal(NetworkConnection conn)
        {
            // A client joining a running game is told the scene to load.
            if (!string.IsNullOrEmpty(networkSceneName) && networkSceneName != offlineScene)
                conn.Send(new SceneMessage { sceneName = networkSceneName });
            OnServerConnect(conn);
        }

        void OnServerAddPlayerInternal(NetworkConnection conn)
        {
            if (autoCreatePlayer && playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            if (autoCreatePlayer && playerPrefab.GetComponent<NetworkIdentity>() == null) { Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab."); return; }
            // A warning, where Mirror logs an error: a remote client receives no objects here, so it
            // can't see that the server already made its player.
            if (conn.identity != null) { Debug.LogWarning("There is already a player for this connection."); return; }
            OnServerAddPlayer(conn);
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
            Debug.Log("OnServerDisconnect: Client disconnected.");
        }

        public virtual void OnServerReady(NetworkConnection conn) => NetworkServer.SetClientReady(conn);

        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
            // The player always spawns at the prefab's own position and rotation here; Mirror's
            // default places it at a registered start position from GetStartPosition when there is
            // one.
            GameObject player = Instantiate(playerPrefab);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }

        #endregion

        #region client callbacks

        void OnClientDisconnectInternal(NetworkConnection conn)
        {
            if (_mode == Mode.Offline) return;
            OnClientDisconnect(conn);
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (!NetworkClient.ready) NetworkClient.Ready();
            if (autoCreatePlayer) NetworkClient.AddPlayer();
        }

        public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();

        public virtual void OnClientNotReady(NetworkConnection conn) { }

        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }

        public virtual void OnClientSceneChanged(NetworkConnection conn, bool connected = true)
        {
            if (!connected) return;
            if (!NetworkClient.ready) NetworkClient.Ready();
            // This stub does not check the scene operation or authentication, so it also adds a
            // player after an additive load or unload. Mirror's default calls AddPlayer only after
            // a normal scene change, and only for an authenticated connection.
            if (autoCreatePlayer && NetworkClient.localPlayer == null) NetworkClient.AddPlayer();
        }

        #endregion

        #region start/stop callbacks

        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopHost() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }

        #endregion

        /// <summary>
        /// Run by the engine at start and on every StandIn.Reset: closes sockets and forgets every
        /// server, client, spawned object and manager, so each test starts with no network.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void ResetStatics()
        {
            TcpTransport.ShutdownAll();
            Discovery.NetworkDiscovery.ShutdownAll();
            NetworkServer.ResetStatics();
            NetworkClient.ResetStatics();
            NetworkIdentity.ResetStatics();
            Transport.activeTransport = null;
            singleton = null;
            networkSceneName = "";
            loadingSceneAsync = null;
        }
    }
}
