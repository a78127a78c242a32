using UnityEngine;

public static class LevelStats
{
    public static void SaveStats(string level, int hp, int maxHp)
    {
        PlayerPrefs.SetInt(level + "_Hp", hp);
        PlayerPrefs.SetInt(level + "_MaxHp", maxHp);
    }
}
