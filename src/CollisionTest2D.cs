/*
 * Each frame, counts the colliders on the chosen layers that overlap a circle around this object,
 * storing at most ten of them in a reused buffer.
 */
using UnityEngine;

public class CollisionTest2D : MonoBehaviour
{
    public float Radius = 0.5f;
    public LayerMask LayerMask;

    private ContactFilter2D _contactFilter2D;
    private Collider2D[] results = new Collider2D[10];
    private int collisionCount;


    private void Start()
    {
        _contactFilter2D = new ContactFilter2D();
        _contactFilter2D.SetLayerMask(LayerMask);
    }


    private void Update()
    {
        collisionCount = Physics2D.OverlapCircle(transform.position, Radius, _contactFilter2D, results);
    }
}
