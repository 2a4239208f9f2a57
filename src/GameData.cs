/// <summary>
/// Serializable save state: current scene data and both players' data.
/// </summary>
[System.Serializable]
public class GameData
{
    public SceneData CurrentSceneData;
    public PlayerData PlayerData_Player1 = PlayerData.New;
    public PlayerData PlayerData_Player2 = PlayerData.New;
}
