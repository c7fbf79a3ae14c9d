/*
 * Stores PlayerData in a fixed file with BinaryFormatter and reads it back. Reads go through a
 * binder that accepts PlayerData alone. LoadPlayer returns null when the file is missing.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class SaveSystem 
{
    public static void SavePlayer (Player player)
    {
        BinaryFormatter formatter = new BinaryFormatter();
        string path = "C:/Users/Public/VelraRix/rzz/player.rzz";
        // FileMode.Create overwrites an existing file but does not create missing folders.
        FileStream stream = new FileStream(path, FileMode.Create);

        PlayerData data = new PlayerData(player);

        formatter.Serialize(stream, data);
        stream.Close();

    }
    public static PlayerData LoadPlayer()
    {
        string path = "C:/Users/Public/VelraRix/rzz/player.rzz";
        if (File.Exists(path))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new PlayerDataBinder();
            FileStream stream = new FileStream(path, FileMode.Open);
            // The "as" cast yields null if the stored object is not a PlayerData.
            PlayerData data = formatter.Deserialize(stream) as PlayerData;
            stream.Close();
            return data;
        }
        return null;
    }

    // Only the save data type may be read back from the file.
    sealed class PlayerDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Only the full type name is compared; the assembly name is ignored.
            if (typeName == typeof(PlayerData).FullName)
            {
                return typeof(PlayerData);
            }
            // Any other type aborts the load with an exception instead of returning data.
            throw new SerializationException("Unexpected type in save file: " + typeName);
        }
    }
}
