using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Levels are scenes. "UnlockedLevel" holds the highest build index the player may start.
/// </summary>
public static class LevelUnlocker
{
    private const string UnlockedLevelKey = "UnlockedLevel";

    public static string GetCurrentLevel() => SceneManager.GetActiveScene().name;

    public static void UnlockNextLevel()
    {
        // Winning an earlier level again never locks a later one.
        int nextLevel = SceneManager.GetActiveScene().buildIndex + 1;
        PlayerPrefs.SetInt(UnlockedLevelKey, Mathf.Max(PlayerPrefs.GetInt(UnlockedLevelKey, 1), nextLevel));
    }
}
