/*
 * Keeps weapons keyed by prefab name to reject duplicates, plus a list in insertion order for
 * selection by a wrapping index.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using Desynched.Weapons;
using Desynched.Network;

public class WeaponInventory : NetworkBehaviour
{

    private Dictionary<string, Weapon_Base> _weaponInventory = new();

    List<Weapon_Base> _weapons = new List<Weapon_Base>();
    SyncList<uint> _weaponNetId = new SyncList<uint>();

    int currentIndex = 0;

    /// <summary>
    /// A second weapon with the same PrefabName is refused and returns false.
    /// </summary>
    public bool TryAddWeaponToInventory(Weapon_Base weapon)
    {
        if (HasWeapon(weapon.PrefabName))
            return false;
        
        _weaponInventory[weapon.PrefabName] = weapon;
        _weapons.Add(weapon);

        return true;
    }

    public bool HasWeapon(string weaponName)
    {
        return _weaponInventory.ContainsKey(weaponName);
    }

    public void ChangeSelection(bool positive)
    {
        if (_weaponInventory.Count == 0)
            return;

        currentIndex += positive ? 1 : -1;

        // Wraps both ways: with 3 weapons, 2 + 1 becomes 0 and 0 - 1 becomes 2.
        currentIndex = currentIndex < 0 ? _weaponInventory.Count - 1 : currentIndex % _weaponInventory.Count;
    }

    public Weapon_Base GetCurrentWeapon()
    {
        // Throws when the inventory is empty, since index 0 does not exist.
        return _weapons[currentIndex];
    }
}
