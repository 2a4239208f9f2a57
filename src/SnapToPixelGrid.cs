/*
 * In each late update, resets the object to its original local offset, then rounds its world
 * position to a 1/16-unit grid. The child follows its parent but lands on whole pixels.
 */
using UnityEngine;

public class SnapToPixelGrid : MonoBehaviour
{
    private const int PPU = 16;
    
    private Vector2 localPosition;
    
    private void Awake()
    {
        localPosition = transform.localPosition;
    }

    private void LateUpdate()
    {
        var t = transform;
        
        if(t.parent == null)
            return;
        
        t.localPosition = localPosition;

        Vector3 position = t.position;
        t.position = RoundToPixel(ref position);
    }

    public Vector3 RoundToPixel(ref Vector3 position)
    {
        // Example: x = 1.03 gives 16.48, which rounds to 16, so x becomes 1.0.
        position.x = Mathf.Round(position.x * PPU) / PPU;
        position.y = Mathf.Round(position.y * PPU) / PPU;
        position.z = Mathf.Round(position.z * PPU) / PPU;
        return position;
    }
}
