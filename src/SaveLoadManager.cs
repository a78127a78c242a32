using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Saves the level to its own file at each wave start, so a load starts that wave again. Values are
/// written one after another and read back in the same order.
/// </summary>
public class SaveLoadManager : MonoBehaviour, ISerializable
{
    // Every tower a platform can hold, upgrades too; a saved tower is found by its TowerName
    [SerializeField]
    private Tower[] towerPrefabs;

    private string FilePath => Path.Combine(Application.persistentDataPath, LevelUnlocker.GetCurrentLevel() + ".sav");

    private void Start()
    {
        FindObjectOfType<WaveManager>().OnWaveStart += SaveCurrentLevel;
    }

    private void SaveCurrentLevel()
    {
        using (var stream = File.Create(FilePath))
        {
            Serialize(new BinaryFormatter(), stream);
        }
    }

    public void Serialize(IFormatter formatter, Stream stream)
    {
        var platforms = FindObjectsOfType<TowerPlatform>();

        formatter.Serialize(stream, WaveManager.CurrentWaveNumber);
        formatter.Serialize(stream, FindObjectOfType<ResourceManager>().CurrentValue);
        formatter.Serialize(stream, FindObjectOfType<Base>().CurrentHp);
        formatter.Serialize(stream, FindObjectOfType<Dropship>().CurrentEnergy);
        formatter.Serialize(stream, FindObjectOfType<Drill>().CurrentEnergy);
        formatter.Serialize(stream, platforms.Select(p => p.CurrentTower ? p.CurrentTower.TowerName : "").ToArray());
        formatter.Serialize(stream, platforms.Select(p => p.CurrentTier).ToArray());
    }

    /// <summary>
    /// Platforms are matched by the order FindObjectsOfType returns them in, the same as when
    /// saved.
    /// </summary>
    public void Deserialize(IFormatter formatter)
    {
        var platforms = FindObjectsOfType<TowerPlatform>();

        using (var stream = File.OpenRead(FilePath))
        {
            WaveManager.CurrentWaveNumber = (int)formatter.Deserialize(stream);
            FindObjectOfType<ResourceManager>().CurrentValue = (int)formatter.Deserialize(stream);
            FindObjectOfType<Base>().CurrentHp = (int)formatter.Deserialize(stream);
            FindObjectOfType<Dropship>().CurrentEnergy = (float)formatter.Deserialize(stream);
            FindObjectOfType<Drill>().SetCurrentEnergy((float)formatter.Deserialize(stream));
            var towerNames = (string[])formatter.Deserialize(stream);
            var tiers = (int[])formatter.Deserialize(stream);

            for (int i = 0; i < platforms.Length; i++)
            {
                if (towerNames[i] != "")
                {
                    var towerPrefab = towerPrefabs.First(t => t.TowerName == towerNames[i]);
                    platforms[i].LoadTowerFromPrefab(towerPrefab, tiers[i]);
                }
            }
        }
    }

    public void Load()
    {
        if (!File.Exists(FilePath))
        {
            return;
        }

        Deserialize(new BinaryFormatter());
    }

    public void DeleteCurrentLevelFile()
    {
        File.Delete(FilePath);
    }
}
