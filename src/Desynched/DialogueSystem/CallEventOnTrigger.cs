/*
 * Trigger zone that fires a UnityEvent on the server when a present player pawn enters, by default
 * only on the first such entry.
 */
using Desynched.Units;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

namespace Desynched.DialogueSystem
{
    public class CallEventOnTrigger : NetworkBehaviour
    {
        public UnityEvent Event;

        public bool OnlyOnce = true;

        private bool triggered;

        void Awake()
        {
            // Put on the IgnoreProjectile layer at wake, overriding the prefab's layer.
            gameObject.layer = LayerMask.NameToLayer("IgnoreProjectile");
        }
        [ServerCallback]
        void OnTriggerEnter2D(Collider2D other)
        {
            if (OnlyOnce && triggered)
                return;

            if (other.TryGetComponent(out PlayerPawn player) && player.GetIsPresentObject())
            {
                Event?.Invoke();
                // Set only after a matching entry, so other colliders never use up a one-shot
                // zone.
                triggered = true;
            }
        }
    }
}
