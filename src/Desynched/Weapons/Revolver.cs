/*
 * Gun that drives its Animator: the IsReloading bool stays true from reload start to reload end,
 * and each shot restarts the shoot state alongside the "revolver" sound.
 */
using Desynched.Audio;
using Mirror;
using UnityEngine;

namespace Desynched.Weapons
{
    public class Revolver : Gun_Base
    {
        private static readonly int hash_IsReloading = Animator.StringToHash("IsReloading");
        private static readonly int hash_revolver_shoot = Animator.StringToHash("revolver_shoot");

        protected override void OnReloadStart()
        {
            _animator.SetBool(hash_IsReloading, true);
        }

        protected override void OnReloadEnd()
        {
            _animator.SetBool(hash_IsReloading, false);
        }

        protected override void ShotFX()
        {
            // Plays on layer 0 from normalized time 0, so rapid shots each replay from the start.
            _animator.Play(hash_revolver_shoot, 0, 0f);
            AudioManager.PlaySoundAtPosition(transform.position, "revolver", InstigatorTimeObject.GetTimeMode());
        }
    }
}
