/*
 * A door that players open or close by interacting with it, optionally limited to one player and
 * to a single use, and that highlights both its visuals on request.
 */
using Mirror;
using Desynched.Network;
using Desynched.Time;
using Desynched.Units;
using UnityEngine;

namespace Desynched.Interact
{
    public class Door_Standalone : Door, IInteractable
    {
        public enum DoorMode
        {
            None,
            CyborgOnly,
            CowboyOnly
        }
        
        public DoorMode _DoorMode = Door_Standalone.DoorMode.None;
        public bool CanOnlyInteractOnce = false;
        private bool _interacted;

        public bool IsHighlighted { get; set; }
        
        public void OnInteract(bool pressed, Pawn interactingPawn)
        {
            // Only presses count, not releases. Refused interactions do not consume the single use.
            if (!pressed || !CanInteract(interactingPawn) || (CanOnlyInteractOnce && _interacted))
            {
                return;
            }

            // The pawn's time mode decides whether the present door or its desync copy changes,
            // and the state of that door decides whether it opens or closes.
            Door door = interactingPawn.GetTimeMode() == TimeMode.Desynch ? (Door)GetDesyncObject() ?? this : this;
            // The opposite of the target door's current state is applied, and the pawn's time mode
            // is passed on so that SetState sends the change to the desync copy in desynch mode.
            if (door.IsOpened)
            {
                CloseDoor(interactingPawn.GetTimeMode());
            }
            else
            {
                OpenDoor(interactingPawn.GetTimeMode());
            }

            // Set only after an accepted press, so with CanOnlyInteractOnce the door toggles at
            // most once.
            _interacted = true;
        }
        
        public bool CanInteract(Pawn interactingPawn)
        {
            // Example: a CyborgOnly door accepts a PlayerPawn whose IsPlayer1 is false and refuses
            // any other pawn, including pawns that are not PlayerPawns.
            switch (_DoorMode)
            {
                case Door_Standalone.DoorMode.None: return true;
                case Door_Standalone.DoorMode.CyborgOnly when interactingPawn is PlayerPawn { IsPlayer1: false }: return true;
                case Door_Standalone.DoorMode.CowboyOnly when interactingPawn is PlayerPawn { IsPlayer1: true }: return true;
                default: return false;
            }
        }

        public void SetHighlighted(bool highlight)
        {
            foreach (SpriteRenderer sr in _openedDoorSpriteRenderers)
            {
                sr.SetHighlighted(highlight);
            }
            
            foreach (SpriteRenderer sr in _closedDoorSpriteRenderers)
            {
                sr.SetHighlighted(highlight);
            }
            
            // Records the state so callers can read it through IsHighlighted.
            IsHighlighted = highlight;
        }
    }
}
