/*
 * Enemy pawn variant with no animation handling; showing or hiding it toggles the sprite
 * renderer's GameObject.
 */
using Desynched.Units;
using Desynched.Units.Enemies;
using Mirror;
using UnityEngine;

public class AutoTurret : EnemyPawn
{
    protected override void ApplyAnimations()
    {
    }

    protected override void UpdateAnimationData()
    {
    }

    protected override void SetVisible(bool visible)
    {
        _spriteRenderer.gameObject.SetActive(visible);
    }
}
