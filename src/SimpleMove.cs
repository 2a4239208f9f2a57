/*
 * Moves a Rigidbody2D at a fixed speed using the legacy Horizontal and Vertical axes. It also
 * tracks the mouse's world position and draws a small gizmo cube there.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody2D))]
public class SimpleMove : MonoBehaviour
{
    public float Speed;

    private Rigidbody2D Rigidbody2D;
    private Vector2 MousePos;
    private Vector2 WorldMousePos;

    private void Awake()
    {
        Rigidbody2D = GetComponent<Rigidbody2D>();
    }

    void Update()
    {
        Vector2 movement;
        movement.x = Input.GetAxisRaw("Horizontal");
        movement.y = Input.GetAxisRaw("Vertical");
        // Normalizing keeps diagonal speed equal to straight speed; zero input stays zero.
        movement.Normalize();
        Rigidbody2D.velocity = movement * Speed;

        MousePos = Mouse.current.position.ReadValue();
        WorldMousePos = Camera.main.ScreenToWorldPoint(MousePos);
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawCube(WorldMousePos, Vector3.one * 0.2f);
    }
}
