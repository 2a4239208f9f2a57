/// <summary>
/// Serializable per-player state. New starts at 10 of 10 health, and unlocks are bits of
/// UnlocksMask read as the Unlocks flags.
/// </summary>
[System.Serializable]
public class PlayerData
{
    public static PlayerData New => new PlayerData() { CurrentHealth = 10, MaxHealth = 10 };

    public float Position_X, Position_Y;
    public float CurrentHealth, MaxHealth;
    public string EquippedWeapon;

    public int UnlocksMask;

    [System.Flags]
    public enum Unlocks { TimeJump = 1, BulletTime = 2}
    public bool HasUnlocked(Unlocks unlock) => ((Unlocks)UnlocksMask).HasFlag(unlock);
}
