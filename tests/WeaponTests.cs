using System.Linq;
using Desynched.Interact;
using Desynched.Player;
using Desynched.Units;
using UnityEngine;
using Xunit;

/// <summary>Weapon pickups: taking one, dropping the old one, and the saved weapon on the next spawn.</summary>
public class WeaponTests
{
    [Fact]
    public void APickedUpWeaponIsEquippedTheOldOneDroppedAndTheSaveRestoresIt()
    {
        Play.HostNewGame();
        var pawn = PlayerController.LocalPlayerContr.Pawn;
        var revolver = Play.Find("Pickup_Revolver").GetComponent<Pickup_Weapon>();
        Play.Run("key D down", "frames 24", "key D up", "frames 2"); // next to the Revolver at (1, 0)
        Assert.True(revolver.IsHighlighted);
        Play.Run("key E down", "frames 2", "key E up", "frames 2");
        Assert.Equal("Revolver", pawn.EquippedWeapon.PrefabName);
        Assert.True(revolver == null);
        Assert.Single(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "interact_weaponequip"); // once, also on the host
        Assert.All(Object.FindObjectsOfType<PlayerPawn>(), p => Assert.Equal("Revolver", p.EquippedWeapon.PrefabName)); // its time copies too

        Play.Run("key W down", "frames 30", "key W up", "key E down", "frames 2", "key E up", "frames 2"); // up to the Shotgun at (1, 3)
        Assert.Equal("Shotgun", pawn.EquippedWeapon.PrefabName);
        var dropped = Object.FindObjectsOfType<Pickup_Weapon>().Single(p => p.WeaponName == "Revolver");
        Assert.InRange(Vector2.Distance(pawn.transform.position, dropped.transform.position), 0, 0.5f);
        Assert.True(SaveManager.Load(out var save));
        Assert.Equal("Shotgun", save.PlayerData_Player1.EquippedWeapon);
        Assert.Empty(StandIn.Errors);

        Play.Start(keepSave: true);
        Play.Run("click Play", "click Host", "click Continue", "frames 200");
        Assert.Equal("Shotgun", PlayerController.LocalPlayerContr.Pawn.EquippedWeapon.PrefabName);
    }
}
