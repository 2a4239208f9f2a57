/*
 * Revolver attack for AI units. Awake finds the WeaponHolder child and its ShotSpawn. The primary
 * attack fires a projectile from there, limited by a next-ready timestamp. The secondary and
 * tertiary attacks do nothing.
 */
using Desynched.Health;
using Desynched.Weapons;
using UnityEngine;

public class AI_Attack_Revolver : AI_Attack_Base
{
    private float _nextShotReadyTime;
    [SerializeField] private GameObject projectilePrefab;
    public GameObject weaponHolder;
    public Transform shotSpawn;
    public float projectileSpeed;

    public float _shotCooldown = 0.3f;

    public bool canShoot = false;

    private void Awake()
    {
        weaponHolder = transform.Find("WeaponHolder")?.gameObject;
        if (weaponHolder != null)
        {
            shotSpawn = weaponHolder.transform.Find("ShotSpawn");
        }
    }

    public void NormalShoot()
    {
        var currentTime = Time.time;
        // The comparison is strict: with a 0.3 cooldown and a shot at time 2.0, the next shot is
        // allowed only after 2.3.
        if (currentTime > _nextShotReadyTime)
        {
            var projectile = Instantiate(projectilePrefab, shotSpawn.position, shotSpawn.rotation);
            var rb2D = projectile.GetComponent<Rigidbody2D>();
            // The force follows this object's right axis, not shotSpawn's rotation, and the
            // projectile prefab must have a Rigidbody2D.
            rb2D.AddForce(transform.right * projectileSpeed);
            _nextShotReadyTime = currentTime + _shotCooldown;
        }
    }

    public override void PrimaryAttack()
    {
        NormalShoot();
    }

    public override void SecondaryAttack()
    {
    }

    public override void TertiaryAttack()
    {
    }

    public override bool ShotCoolDownElapsed(bool canAttack)
    {
        return false;
    }
}
