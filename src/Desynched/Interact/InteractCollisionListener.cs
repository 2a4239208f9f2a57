/*
 * Passes this object's 2D trigger enter and exit events to assignable delegates, so another
 * component can react to this collider's contacts.
 */
using System;
using UnityEngine;

namespace Desynched.Interact
{
    public class InteractCollisionListener : MonoBehaviour
    {
        public Action<Collider2D> OnTriggerEnter;
        public Action<Collider2D> OnTriggerExit;
        
        public void OnTriggerEnter2D(Collider2D other)
        {
            OnTriggerEnter?.Invoke(other);
        }
        
        private void OnTriggerExit2D(Collider2D other)
        {
            OnTriggerExit?.Invoke(other);
        }
    }
}
