/*
 * Runs the game over panel through a single instance I. Awake hides the panel and registers the
 * client-side GameOverMessage handler. The server drives the state: SetActive(true) shows the
 * panel, replays its animation and sends GameOverMessage(true) to the remote player's connection.
 * Retry on the server reloads the last save, sends GameOverMessage(false) and hides the panel. On
 * a client, Retry disables itself until the server's message arrives; the message then re-enables
 * it and shows or hides the panel as the server says.
 */
using Desynched.Player;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace Desynched.Menu
{
    public class GameOverMenu : MonoBehaviour
    {
        /// <summary>
        /// Used by the static SetActive. Awake keeps the first instance and destroys the GameObject
        /// of any later copy.
        /// </summary>
        public static GameOverMenu I;


        private Animation _animation;
        
        [SerializeField]
        public Image Time;
        [SerializeField]
        public Image Paradox;
        [SerializeField]
        public Image Continue;
        [SerializeField]
        public Button Retry;
        [SerializeField]
        public Button Quit;
        
        void Awake()
        {
            //destroy if duplicate
            if (I && I != this)
            {
                Destroy(gameObject);
                return;
            }
            I = this;
            
            _animation = GetComponent<Animation>();
            SetActive(false);
            // Registering in Awake puts the handler in place before the server can send
            // GameOverMessage to this client.
            NetworkClient.RegisterHandler<GameOverMessage>(OnGameOverMessage, true);
        }

        private void Start()
        {
            //add buttons onclicks
            //menu buttons
            Quit.onClick.AddListener(Button_Quit);
            Retry.onClick.AddListener(Button_Retry);
        }
        
        public static void SetActive(bool active)
        {
            I.gameObject.SetActive(active);
           if (active)
           {
               // Only the server forwards the state, over the remote player's connection, so the
               // other machine shows or hides its menu to match.
               if (NetworkServer.active && PlayerController.RemotePlayerContr != null)
               {
                   PlayerController.RemotePlayerContr.connectionToClient.Send(new GameOverMessage(true));
               }
               // Rewinding before Play restarts the animation from its first frame, even if it
               // already ran.
               I._animation.Rewind();
               I._animation.Play();
           }
           else I._animation.Stop();
           
        }

        private void Button_Quit()
        {
           Network.DesynchedNetworkManager.Quit();
           SetActive(false);
        }

        private void Button_Retry()
        {
            //request to load last save point
                //if server, send reload message, reload level
                if (NetworkServer.active)
                {
                    Network.DesynchedNetworkManager.LoadGame();
                    //go back to prev menu
                    if (PlayerController.RemotePlayerContr != null)
                    {
                        // Sending false tells the remote client to hide its menu, since the server
                        // has already started reloading.
                        PlayerController.RemotePlayerContr.connectionToClient.Send(new GameOverMessage(false));
                    }
                    SetActive(false);
                }
                //client, waiting for reload message
                else
                {
                    // A client cannot reload the save itself, so the button stays disabled until
                    // OnGameOverMessage turns it back on.
                    Retry.interactable = false;
                    //wait for server to send reload message
                }
        }

        #region NetworkMessages

        /// <summary>
        /// Message to set GameOver menu to active or not active (this is called on the client)
        /// </summary>
        public struct GameOverMessage: NetworkMessage
        {
            public bool GameOver;

            public GameOverMessage(bool gameOver )
            {
                GameOver = gameOver;
            }
        }
        public void OnGameOverMessage(GameOverMessage message)
        {
            Debug.Log("GameOverMessage received");
            // A server instance ignores the message, because SetActive on the server has already
            // set its own menu.
            if(NetworkServer.active) 
                return;
            
            Retry.interactable = true;
            SetActive(message.GameOver);
        }

        #endregion
    }
}
