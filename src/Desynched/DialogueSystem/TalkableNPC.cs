/*
 * Interactable NPC that owns a speech bubble and plays a dialogue chosen by which player
 * interacts. OnInteract records the player and picks element 0 of dialogueData for player 1 or
 * element 1 for player 2 when there is more than one. It advances the bubble locally and sends the
 * same asset to the other clients through RPC_Interact, which advances theirs. The bubble's action
 * tags fire indexed UnityEvents, and emotion changes are logged.
 */
using Desynched.Interact;
using Desynched.Units;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Desynched.DialogueSystem
{
    public class TalkableNPC : NetworkBehaviour, IInteractable
    {
        [SerializeField] private NPCData NPCData;

        [Tooltip("Element 0 = Cowboy(Player1) | Element 1 = Cyborg(Player2)")]
        [SerializeField] private DialogueData[] dialogueData;
        [SerializeField] private UnityEvent[] events;
        private Material _normalMat;
        [SerializeField] private Material highlightedMat;
        private SpriteRenderer _spriteRenderer;

        [HideInInspector] public GameObject prefab;
        /// <summary>
        /// A SyncVar, so the server's assignment reaches clients; it decides which asset
        /// RPC_GetSpecificPlayerDialogueData returns.
        /// </summary>
        [SyncVar] public PlayerPawn interactingPlayer;
        
        private Dialogue _dialogue;

        public bool inDialogue = false;
        public bool IsHighlighted { get; set; }

        private void Awake()
        {
            _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
           
            // The bubble is built at wake with the first asset and the NPC's name and colors; the
            // asset is swapped on each interaction.
            _dialogue = Dialogue.Create(transform, dialogueData[0], NPCData);
        }

        private void OnEnable()
        {
            // Unity runs Awake before OnEnable, so _dialogue exists here; paired with OnDisable to
            // avoid duplicate handlers.
            _dialogue.OnEmotionChange += EmotionChanger;
            _dialogue.OnDialogueAction += SetAction;
        }

        private void OnDisable()
        {
            _dialogue.OnEmotionChange -= EmotionChanger;
            _dialogue.OnDialogueAction -= SetAction;
        }

        private void EmotionChanger(Emotion e)
        {
            switch (e)
            {
                case Emotion.surprised:
                    print("Emotion is surprised!");
                    break;
                case Emotion.angry:
                    print("Emotion is angry!");
                    break;
                case Emotion.sad:
                    print("Emotion is sad!");
                    break;
                case Emotion.happy:
                    print("Emotion is happy!");
                    break;
                default:
                    // Any Emotion value without a case throws.
                    throw new System.ArgumentOutOfRangeException(nameof(e), e, null);
            }
        }

        private void SetAction(string action)
        {
            // As in CallPlayerDialogue, "eventN" invokes events[N]; the named tags below are
            // checked separately.
            if (action.StartsWith("event") && int.TryParse(action.Substring(5), out int index))
            {
                events[index]?.Invoke();
            }
            
            switch (action)
            {
                case "shake":
                    break;
                case "sparkle":
                    print("Should play sparkle audio, but theres no sparkle audio yet");
                    break;
                case "rain":
                    print("Should play rain audio, but theres no sparkle audio yet");
                    break;
                default:
                    return;
            }
        }

        public void OnInteract(bool pressed, Pawn interactingPawn)
        {
            // The player is stored on both press and release, but only a press advances the
            // dialogue.
            interactingPlayer = (PlayerPawn)interactingPawn;
            if (!pressed)
                return;
            // Chosen once and sent along, so every machine shows the same blocks.
            var specificDialogueData = RPC_GetSpecificPlayerDialogueData();
            _dialogue._dialogueData = specificDialogueData;
            _dialogue.Interact();
            RPC_Interact(specificDialogueData);
        }

        public bool CanInteract(Pawn interactingPawn)
        {
            return true;
        }

        [ClientRpc(includeOwner = false)]
        private void RPC_Interact(DialogueData specificDialogueData)
        {
            // The host already advanced in OnInteract; returning here keeps its bubble from
            // advancing twice.
            if (isServer) return;
            RPC_GetSpecificPlayerDialogueData();
            _dialogue._dialogueData = specificDialogueData;
            _dialogue.Interact();
        }
        
        [Server]
        private DialogueData RPC_GetSpecificPlayerDialogueData()
        {
            // With a single asset both players get element 0; otherwise IsPlayer1 picks element 0
            // or 1, and later elements are never used.
            if (dialogueData.Length > 1)
            {
                if (interactingPlayer.IsPlayer1)
                    return dialogueData[0];
                return dialogueData[1];
            }
            return dialogueData[0];
        }

        public void SetHighlighted(bool highlight)
        {
            // The SpriteRenderer extension does the visual highlight; IsHighlighted keeps the
            // state for callers.
            _spriteRenderer.SetHighlighted(highlight);
            IsHighlighted = highlight;
        }
    }
}
