/*
 * Relays Unity's 2D collision enter, stay and exit callbacks as C# events that other components
 * can subscribe to. They are forwarded only while a Mirror server is active, so clients never
 * raise them.
 */
using System;
using Mirror;
using UnityEngine;

public class CollisionListener : MonoBehaviour
{
    public event Action<Collision2D> OnCollisionEnter;
    public event Action<Collision2D> OnCollisionStay;
    public event Action<Collision2D> OnCollisionExit;

    [ServerCallback]
    private void OnCollisionEnter2D(Collision2D other)
    {
        if (!NetworkServer.active) return;
        
        OnCollisionEnter?.Invoke(other);
    }
    
    [ServerCallback]
    private void OnCollisionStay2D(Collision2D other)
    {
        if (!NetworkServer.active) return;

        OnCollisionStay?.Invoke(other);
    }
    
    [ServerCallback]
    private void OnCollisionExit2D(Collision2D other)
    {
        if (!NetworkServer.active) return;

        OnCollisionExit?.Invoke(other);
    }
}
