/*
 * Stores the game as JSON in a fixed file under Application.persistentDataPath, and stores the
 * last IP as a length-prefixed string in another file there. Each method reports success as a bool
 * and logs failures. The load methods also return the value through an out parameter.
 */
using System;
using System.IO;
using UnityEngine;

public static class SaveManager
{
    private const string NAME_SAVEGAME = "/save.c00m";
    private const string NAME_SAVED_IP = "/last.looooooooooooooong";

    public static bool Save(GameData gameData)
    {
        string path = Application.persistentDataPath + NAME_SAVEGAME;
        // File.Create replaces any existing save, so each Save writes the whole state anew.
        FileStream stream = File.Create(path);

        try
        {
            using (StreamWriter writer = new StreamWriter(stream))
                writer.Write(JsonUtility.ToJson(gameData));
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to save: {e}");
            return false;
        }
        finally
        {
            // The writer has already closed the stream. Closing it again has no further effect,
            // and it covers a throw before the writer existed.
            stream.Close();
        }
        Debug.Log("Game saved successfully!, Scene: " + gameData.CurrentSceneData.SceneName);
        return true;
    }

    public static bool SaveExists => File.Exists(Application.persistentDataPath + NAME_SAVEGAME);

    public static bool Load(out GameData gameData)
    {
        string path = Application.persistentDataPath + NAME_SAVEGAME;

        gameData = null;

        // If the file is missing, gameData stays null and false is returned without opening
        // anything.
        if (!File.Exists(path))
        {
            Debug.LogWarning("Failed to load saveData: no saveData found.");
            return false;
        }

        FileStream stream = File.OpenRead(path);

        try
        {
            using (StreamReader reader = new StreamReader(stream))
                gameData = JsonUtility.FromJson<GameData>(reader.ReadToEnd());
            // A null result is reported as failure, with gameData left null.
            if (gameData == null) return false;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            return false;
        }
        finally
        {
            stream.Close();
        }

        Debug.Log("SaveData loaded successfully! Scene to load: " + gameData.CurrentSceneData.SceneName);
        return true;
    }

    // IP Addresses

    public static bool SaveLastIp (string ip)
    {
        string path = Application.persistentDataPath + NAME_SAVED_IP;

        try
        {
            using (BinaryWriter writer = new BinaryWriter(File.Exists(path) ? File.OpenWrite(path) : File.Create(path)))
            {
                // BinaryWriter prefixes the string with its length, which ReadString in LoadLastIp
                // reads back.
                writer.Write(ip);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to save: {e}");
            return false;
        }

        return true;
    }

    public static bool LoadLastIp(out string lastIp)
    {
        string path = Application.persistentDataPath + NAME_SAVED_IP;

        if (!File.Exists(path))
        {
            lastIp = null;
            return false;
        }

        try
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                lastIp = reader.ReadString();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Failed to load IP: {e}");
            // A missing file yields null and a read failure yields an empty string; both return
            // false.
            lastIp = "";
            return false;
        }

        return true;
    }
}
