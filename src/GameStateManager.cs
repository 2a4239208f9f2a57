/*
 * Gives static access to one GameData held by the newest instance, which updates scene and player
 * fields and passes the whole object to SaveManager. The player update methods change the
 * PlayerData returned by GetPlayerData in place. Only UpdatePlayerWeapon saves at once; other
 * changes reach disk on the next SaveGameState call.
 */
using UnityEngine;

public class GameStateManager : MonoBehaviour
{
    private static GameStateManager I;
    public static bool Exists => I != null;
    private GameData GameData = new GameData();

    private void Awake()
    {
        // The older instance's GameObject is destroyed and the newest one takes over, so the older
        // instance's data is dropped.
        if(I)
        {
            Destroy(I.gameObject);
        }
        I = this;
    }

    public static void UpdateSceneData (SceneData sceneData)
    {
        I.GameData.CurrentSceneData = sceneData;
    }

    public static void SetPlayerData (bool player1, PlayerData playerData)
    {
        if (player1)
            I.GameData.PlayerData_Player1 = playerData;
        else
            I.GameData.PlayerData_Player2 = playerData;
    }

    public static void SetGameData (GameData gameData)
    {
        I.GameData = gameData;
    }

    #region Update Player Data

    public static SceneData GetSavedScene ()
    {
        return I.GameData.CurrentSceneData;
    }

    public static void SetSceneData (SceneData sceneData)
    {
        I.GameData.CurrentSceneData = sceneData;
    }


    #region playerData

    public static void UpdatePlayerHealth (bool player1, float newHealth)
    {
        GetPlayerData(player1).CurrentHealth = newHealth;
    }


    public static void UpdatePlayerPosition (bool player1, Vector2 newPos)
    {
        GetPlayerData(player1).Position_X = newPos.x;
        GetPlayerData(player1).Position_Y = newPos.y;
    }

    public static void UpdatePlayerUnlocks (bool player1, PlayerData.Unlocks unlock)
    {
        // Bits are only added: a mask of 1 combined with BulletTime (2) becomes 3, and nothing
        // here clears an unlock.
        GetPlayerData(player1).UnlocksMask |= (int)unlock;
    }

    public static void UpdatePlayerWeapon(bool player1, string weapon)
    {
        GetPlayerData(player1).EquippedWeapon = weapon;
        SaveGameState();
    }
    #endregion

    #endregion

    #region Access Player Data

    public static bool PlayerHasUnlocked (bool player1, PlayerData.Unlocks unlock)
    {
        return GetPlayerData(player1).HasUnlocked(unlock);
    }

    public static PlayerData GetPlayerData (bool player1) => player1 ? I.GameData.PlayerData_Player1 : I.GameData.PlayerData_Player2;
    #endregion

    #region Save Management

    /// <summary>
    /// Returns SaveManager's result, which is false when serializing or writing fails.
    /// </summary>
    public static bool SaveGameState () => SaveManager.Save(I.GameData);

    #endregion
}
