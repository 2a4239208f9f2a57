/*
 * Drives the main menu: four panels (root, play, host and join) that SetMenu shows and hides,
 * buttons that move between them, and the host and join actions. Hosting starts a new game or
 * continues a saved one, whose data Start loads ahead of time. Joining goes either through a typed
 * IPv4 address, checked on every edit, or through discovered servers listed as buttons keyed by
 * server id. Any connection attempt shows an overlay, and a coroutine waits for the client to
 * connect or stop, then plays a success or failure animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Desynched.Network;
using Mirror;
using Mirror.Discovery;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Desynched.Menu
{
    public class MainMenuLogic : MonoBehaviour
    {
        [HeaderAttribute("Root")]
        [SerializeField] private Button Play;
        [SerializeField] private Button Settings;
        [SerializeField] private Button Quit;
        [HeaderAttribute("Play")]
        [SerializeField] private Button Host;
        [SerializeField] private Button Join;
        [SerializeField] private Button Back_Play;
        [HeaderAttribute("Host")]
        [SerializeField] private Button New;
        [SerializeField] private Button Continue;
        [SerializeField] private Button Back_Host;
        [HeaderAttribute("Join")]
        [SerializeField] private TMP_InputField Ip;
        [SerializeField] private Button JoinViaIp;
        [SerializeField] private Button Back_Join;
        [SerializeField] private RectTransform contentBox;
        [SerializeField] private GameObject ServerList;
        [SerializeField] private GameObject FoundServerButtonPrefab;
        [SerializeField] private Button RefreshServerList;
        [SerializeField] private GameObject NoServersFoundText;
        [SerializeField] private GameObject ConnectionOverlay;
        /// <summary>
        /// Taken from ConnectionOverlay in Start; its connecting flag and success trigger show how
        /// the attempt is going.
        /// </summary>
        private Animator connectionAnimator;

        private GameObject[] root;
        private GameObject[] play;
        private GameObject[] host;
        private GameObject[] join;
        /// <summary>
        /// elements holds every panel element plus the overlay, so SetMenu can hide them all before
        /// showing one panel.
        /// </summary>
        private GameObject[] elements;

        /// <summary>
        /// One button per discovered server id, so repeated answers from a server update its button
        /// instead of adding another.
        /// </summary>
        private Dictionary<long, FoundServerButton> _serverButtons = new();
        
        /// <summary>
        /// Set in Start from SaveManager.SaveExists; when false, the host panel hides Continue.
        /// </summary>
        private bool EnableContinueButton;
        
        void Start()
        {
            connectionAnimator = ConnectionOverlay.GetComponent<Animator>();
            
            root = new GameObject[] { Play.gameObject, Settings.gameObject, Quit.gameObject };
            play = new GameObject[] { Host.gameObject, Join.gameObject, Back_Play.gameObject };
            host = new GameObject[] { New.gameObject, Continue.gameObject, Back_Host.gameObject };
            join = new GameObject[]
                { Ip.gameObject, Back_Join.gameObject, JoinViaIp.gameObject, ServerList, RefreshServerList.gameObject, NoServersFoundText };
            elements = new GameObject[] { root[0], root[1], root[2], play[0], play[01], play[2], host[0], host[1], host[2], join[0], join[1], join[2], join[3], join[4], join[5], ConnectionOverlay};

            Play.onClick.AddListener(Button_Play);
            Settings.onClick.AddListener(Button_Settings);
            Quit.onClick.AddListener(Button_Quit);
            // Disabling the Button component leaves Settings visible but unresponsive to clicks.
            Settings.enabled = false;
            
            Host.onClick.AddListener(Button_Host);
            Join.onClick.AddListener(Button_Join);
            Back_Play.onClick.AddListener(Button_Back_Play);

            New.onClick.AddListener(Button_New);
            Continue.onClick.AddListener(Button_Continue);
            Back_Host.onClick.AddListener(Button_Back_Host);

            Back_Join.onClick.AddListener(Button_Back_Join);
            Ip.onValueChanged.AddListener(Input_IP_OnInput);
            JoinViaIp.onClick.AddListener(Button_JoinViaIp);
            RefreshServerList.onClick.AddListener(BroadcastServerDiscovery);
            
            EnableContinueButton = SaveManager.SaveExists;
            
            // The discovery event is static, so OnDestroy removes this handler again.
            DesynchedNetworkManager.Client_OnServerFound += OnDiscoveredServer;

            SetMenu(0);

            if (SaveManager.LoadLastIp(out string lastIp))
            {
                Ip.text = lastIp;
            }

            // Saved data is handed to GameStateManager here, before any hosting begins.
            if (EnableContinueButton && SaveManager.Load(out GameData data))
            {
                GameStateManager.SetGameData(data);
            }

        }

        /// <summary>
        /// Menu ids are 0 root, 1 play, 2 host and 3 join; any other id leaves every element
        /// hidden.
        /// </summary>
        private void SetMenu(int id)
        {
            SetElementsActive(elements, false);
            
            switch (id)
            {
                case 0:
                    SetElementsActive(root, true);
                    break;
                case 1:
                    SetElementsActive(play, true);
                    break;
                case 2:
                    SetElementsActive(host, true);
                    if (!EnableContinueButton)
                        Continue.gameObject.SetActive(false);
                    break;
                case 3:
                    // The join panel restores the IP button from the last validation and starts
                    // discovery with a fresh broadcast.
                    JoinViaIp.interactable = validIP;
                    SetElementsActive(join, true);
                    DesynchedNetworkManager.Client_SetDiscovery(true);
                    BroadcastServerDiscovery();
                    break;
                default: break;
            }
        }

        private void SetElementsActive(GameObject[] e, bool active)
        {
            foreach (GameObject element in e)
                element.SetActive(active);
        }
        
        private void Button_Play()
            => SetMenu(1);

        private void Button_Settings()
        {
            
        }

        private void Button_Quit()
            => Application.Quit();

        private void Button_Host()
            => SetMenu(2);
        
        private void Button_Join()
            => SetMenu(3);

        private void Button_Back_Play()
            => SetMenu(0);

        private void Button_New()
        {
            DesynchedNetworkManager.StartHosting();
            DesynchedNetworkManager.StartNewGame();
        }

        private void Button_Continue()
        {
            DesynchedNetworkManager.StartHosting();
            DesynchedNetworkManager.LoadGame();
        }

        private void Button_Back_Host()
            => SetMenu(1);
        
        private void Button_Back_Join()
        {
            // Discovery is switched off when leaving the join panel; SetMenu(3) turns it back on.
            DesynchedNetworkManager.Client_SetDiscovery(false);
            SetMenu(1);
        }
             
        IPAddress _ipAddressToJoin;
        /// <summary>
        /// Set by Input_IP_OnInput and read by Button_JoinViaIp and the join panel.
        /// </summary>
        bool validIP;
        private void Input_IP_OnInput(string input)
        {
            // Count occurences of '.'
            int dots = input.Length - input.Replace(".", "").Length;
            
            // Input validation
            if (IPAddress.TryParse(input, out _ipAddressToJoin) && dots == 3)
            {
                Ip.textComponent.color = Color.green;
                validIP = true;
                // A valid address is written to the network manager at once, so a later
                // StartClient connects to it.
                NetworkManager.singleton.networkAddress = _ipAddressToJoin.ToString();
            }
            else
            {
                Ip.textComponent.color = Color.white;
                validIP = false;
            }

            JoinViaIp.interactable = validIP;
        }
        
        private void Button_JoinViaIp()
        {
            if (!validIP)
            {
                return;
            }

            // The address is saved before connecting, so Start refills the field the next time the
            // menu opens.
            SaveManager.SaveLastIp(_ipAddressToJoin.ToString());
            NetworkManager.singleton.StartClient();
            OnConnectionAttempt();
        }

        private void OnDiscoveredServer(ServerResponse info)
        {
            // The first response hides the no-servers text that BroadcastServerDiscovery showed.
            if (NoServersFoundText.activeSelf)
            {
                NoServersFoundText.SetActive(false);
            }
            
            string ip = info.EndPoint.Address.ToString();

            if (!_serverButtons.TryGetValue(info.serverId, out FoundServerButton foundServerButton))
            {
                var button = Instantiate(FoundServerButtonPrefab, contentBox).GetComponent<FoundServerButton>();
                // Buttons for discovered servers get OnConnectionAttempt, so joining from the list
                // also shows the overlay.
                button.Initialize(ip, info, OnConnectionAttempt);
                _serverButtons[info.serverId] = button;
            }
            else
            {
                foundServerButton.SetData(ip, info);
            }
        }

        private void BroadcastServerDiscovery()
        {
            // Old buttons are destroyed and the no-servers text is shown before a new request, so
            // the list is rebuilt from the answers that arrive afterwards.
            foreach (FoundServerButton button in _serverButtons.Values)
            {
                Destroy(button.gameObject);
            }
            _serverButtons.Clear();
            NoServersFoundText.SetActive(true);
            
            DesynchedNetworkManager.BroadcastDiscoveryRequest();
        }
        
        private void OnConnectionAttempt()
        {
            ConnectionOverlay.gameObject.SetActive(true);
            connectionAnimator.SetBool("connecting", true);
            // Join and Back are locked during the attempt; ConnectionRoutine unlocks them when it
            // ends.
            JoinViaIp.interactable = false;
            Back_Join.interactable = false;

            StartCoroutine(ConnectionRoutine());
        }

        private void OnDestroy()
        {
            DesynchedNetworkManager.Client_OnServerFound -= OnDiscoveredServer;
        }

        private IEnumerator ConnectionRoutine()
        {
            // Loops once per frame while the client is still trying, and ends when the client
            // connects or stops being active.
            while (NetworkClient.active && !NetworkClient.isConnected)
            {
                yield return null;
            }

            Debug.Log($"active: {NetworkClient.active}, connected: {NetworkClient.isConnected}");
            
            // connect unsuccessfull
            if (!NetworkClient.isConnected)
            {
                connectionAnimator.SetBool("connecting", false);

                // Realtime waits keep the one-second pause independent of the time scale.
                yield return new WaitForSecondsRealtime(1);
                
                ConnectionOverlay.gameObject.SetActive(false);
            }
            // connect successful
            else
            {
                connectionAnimator.SetTrigger("success");
                
                yield return new WaitForSecondsRealtime(1);

                ConnectionOverlay.gameObject.SetActive(false);
            }
            
            JoinViaIp.interactable = true;
            Back_Join.interactable = true;
        }
    }
}
