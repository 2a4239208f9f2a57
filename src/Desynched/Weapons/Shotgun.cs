/*
 * Gun whose shot effect is the "shotgun" sound at its position, in the instigator's time mode.
 */
using Desynched.Audio;
using UnityEngine;

namespace Desynched.Weapons
{
    public class Shotgun : Gun_Base
    {
        protected override void ShotFX()
        {
            AudioManager.PlaySoundAtPosition(transform.position, "shotgun", InstigatorTimeObject.GetTimeMode());
        }
    }
}
