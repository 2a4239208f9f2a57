/*
 * Abstract contract for AI attack components: three attack slots plus a cooldown query that takes
 * an attack flag.
 */
using Desynched.Weapons;
using UnityEngine;

public abstract class AI_Attack_Base : MonoBehaviour
{
    public abstract void PrimaryAttack();

    public abstract void SecondaryAttack();

    public abstract void TertiaryAttack();

    public abstract bool ShotCoolDownElapsed(bool canAttack);
}
