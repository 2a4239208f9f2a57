using Desynched.Interact;
using Mirror;
using UnityEngine;
using static Build;

/// <summary>
/// Weapon pickups: the Pickup_Weapon prefab (also what a pawn drops when it takes another weapon)
/// and the start room's pickups, a Revolver on Player 1's path and a Shotgun and a MachineGun
/// beside it.
/// </summary>
public static partial class Game
{
    static partial void PickupResources() =>
        StandIn.AddResource("NetworkPrefabs/Interact/Pickups/Pickup_Weapon", Pickup(Prefab("Pickup_Weapon", "Pickup"), null));

    static partial void PickupArea()
    {
        Pickup(Go("Pickup_Revolver", null, 1, 0, "Pickup"), "Revolver");
        Pickup(Go("Pickup_Shotgun", null, 1, 3, "Pickup"), "Shotgun");
        Pickup(Go("Pickup_MachineGun", null, 1, -3, "Pickup"), "MachineGun");
    }

    /// <summary>A pickup: its sprite (the weapon's, set when it spawns) and the weapon's name.</summary>
    static GameObject Pickup(GameObject go, string weaponName)
    {
        go.Add<NetworkIdentity>();
        go.Add<SpriteRenderer>();
        go.Add<Pickup_Weapon>("WeaponName", weaponName);
        return go;
    }
}
