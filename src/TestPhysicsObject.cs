/*
 * Sets a Rigidbody2D moving right at Speed on start; the SIMULATE context menu entry calls
 * TimePhysics.Initialize.
 */
using UnityEngine;

public class TestPhysicsObject : MonoBehaviour
{
    public float Speed = 0.1f;

    private Rigidbody2D _rigidbody2D;
    
    private void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
    }

    private void Start()
    {
        _rigidbody2D.velocity = Vector2.right * Speed;
    }

    [ContextMenu("SIMULATE")]
    public void Simulate()
    {
        Desynched.Time.TimePhysics.Initialize();
    }
}
