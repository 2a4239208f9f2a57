/*
 * Gun variant that plays a positional sound for its shot effects, using the instigator's time
 * mode.
 */
using Desynched.Audio;
using UnityEngine;

namespace Desynched.Weapons
{
    public class DroneGun : Gun_Base
    {
        protected override void ShotFX()
        {
            AudioManager.PlaySoundAtPosition(transform.position, "dronegun", base.InstigatorTimeObject.GetTimeMode(), false);
        }
    }
}
