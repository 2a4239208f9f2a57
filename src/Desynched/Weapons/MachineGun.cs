/*
 * Gun whose shot effect is the "machinegun" sound at its position, in the instigator's time mode.
 */
using Desynched.Audio;
using Mirror;

namespace Desynched.Weapons
{
    public class MachineGun : Gun_Base
    {
        protected override void ShotFX()
        {
            AudioManager.PlaySoundAtPosition(transform.position, "machinegun", InstigatorTimeObject.GetTimeMode());
        }
    }
}
