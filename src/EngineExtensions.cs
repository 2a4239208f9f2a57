using UnityEngine;

/// <summary>
/// Small helpers the scripts call on engine types without importing a namespace.
/// </summary>
public static class EngineExtensions
{
    private static readonly int Highlight = Shader.PropertyToID("Highlight");

    public static SpriteRenderer GetSpriteRenderer(this GameObject gameObject) => gameObject.GetComponent<SpriteRenderer>();

    /// <summary>
    /// Switches the highlight (outline) on the renderer's material: "Highlight" 1 or 0.
    /// </summary>
    public static void SetHighlighted(this SpriteRenderer spriteRenderer, bool highlighted) => spriteRenderer.material.SetFloat(Highlight, highlighted ? 1f : 0f);

    /// <summary>
    /// True if bit number `bit` of the mask is set (a room index in the cleared-rooms mask).
    /// </summary>
    public static bool HasFlag(this ulong mask, int bit) => (mask & (1UL << bit)) != 0;
}
