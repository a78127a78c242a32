/*
 * Holds one wave's enemy prefab, spawn count and seconds between consecutive spawns.
 */
using System;

[Serializable]
public class Wave
{
    public EnemyUnit enemyPrefab;

    public int count;

    public float spawnInterval;
}
