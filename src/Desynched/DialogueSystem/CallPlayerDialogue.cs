/*
 * Shows a chosen dialogue asset above one of the two player pawns on every machine, and lets the
 * dialogue's action tags fire indexed UnityEvents. CallDialogueOnPlayer1 and CallDialogueOnPlayer2
 * run LocalCallDialogue on the caller and send RPC_CallDialogue to the other clients. Each machine
 * picks the pawn from the local and remote player controllers, depending on whether it is the
 * server. The pawn's action callback is wired back to this component only on the server, so event
 * tags fire there.
 */
using Desynched.Player;
using Desynched.Units;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

namespace Desynched.DialogueSystem
{
    public class CallPlayerDialogue : NetworkBehaviour
    {
        public DialogueData[] dialogueDatas;
        public float timeDisplaying;
        public UnityEvent[] dialogueEvents;

        private void SetAction(string action)
        {
            // An action such as "event2" parses the text after the five-letter prefix, giving
            // index 2 into dialogueEvents; other strings do nothing.
            if (action.StartsWith("event") && int.TryParse(action.Substring(5), out int index))
            {
                dialogueEvents[index]?.Invoke();
            }
        }

        /// <summary>
        /// Invokes the event at the index directly; an out-of-range index throws.
        /// </summary>
        public void StartDialogue(int index)
        {
            dialogueEvents[index]?.Invoke();
        }

        private void OnActionCallback(string actionString)
        {
            SetAction(actionString);
        }

        /// <summary>
        /// Shows the dialogue locally, then on the other clients through the RPC, which the host
        /// skips.
        /// </summary>
        public void CallDialogueOnPlayer1(int index)
        {
            LocalCallDialogue(index, true);
            RPC_CallDialogue(index, true);
        }
        
        private void LocalCallDialogue(int index, bool isPlayer1)
        {
            PlayerPawn playerPawn = null;
            if (isPlayer1)
            {
                // On the server, player 1 is the host's own pawn when a local player exists;
                // otherwise the remote one is taken.
                if (isServer && PlayerController.LocalPlayerExists)
                    playerPawn = PlayerController.LocalPlayerContr.Pawn as PlayerPawn;
                else if (PlayerController.RemotePlayerExists)
                    playerPawn = PlayerController.RemotePlayerContr.Pawn as PlayerPawn;
                
                if (!isServer)
                    playerPawn = PlayerController.RemotePlayerContr.Pawn as PlayerPawn;
                
            }
            else
            {
                if (isServer && PlayerController.RemotePlayerExists)
                    playerPawn = PlayerController.RemotePlayerContr.Pawn as PlayerPawn;
                else if (PlayerController.LocalPlayerExists)
                    playerPawn = PlayerController.LocalPlayerContr.Pawn as PlayerPawn;
            }

            if (!playerPawn)
            {
                Debug.LogWarning($"PlayerPawn doesnt exist, isplayer1: {isPlayer1}");
                return;
            }

            // The pawn's Dialogue replaces any running dialogue with this asset and steps through
            // it every timeDisplaying seconds.
            playerPawn.playerDialogue.AutoDisplayDialogue(timeDisplaying, dialogueDatas[index]);
            
            if (!isServer)
                return;
            // Clearing the delegate before subscribing leaves exactly one handler, so repeated
            // dialogues don't fire each event several times.
            playerPawn.playerDialogue.OnDialogueAction = null;
            playerPawn.playerDialogue.OnDialogueAction += OnActionCallback;
        }

        [ClientRpc(includeOwner = false)]
        private void RPC_CallDialogue(int index, bool isPlayer1)
        {
            if (isServer) return;
            LocalCallDialogue(index, isPlayer1);
        }

        public void CallDialogueOnPlayer2(int index)
        {
            LocalCallDialogue(index, false);
            RPC_CallDialogue(index, false);
        }
    }
}
