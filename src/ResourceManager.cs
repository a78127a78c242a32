/*
 * Holds the player's resource count and raises OnResourceValueChanged on every write. The count
 * starts at the serialized value on each game restart and stays at zero until the first restart.
 * Killed enemies add their ResourceValue, and spending goes through ConsumeResources, which never
 * lets the total drop below zero.
 */
using System;
using UnityEngine;

public class ResourceManager : MonoBehaviour
{
    // Starting resource value
    [SerializeField]
    private int startingResourceValue = 1;

    // Current value of resource
    private int _currentValue;

    public Action OnResourceValueChanged { get; set; }

    public int CurrentValue
    {
        get
        {
            return _currentValue;
        }
        set
        {
            _currentValue = value;
            OnResourceValueChanged?.Invoke();
        }
    }
    private void Awake()
    {
        Game.OnGameRestart += OnGameRestart;
    }

    private void OnDestroy()
    {
        Game.OnGameRestart -= OnGameRestart;
    }

    private void Start()
    {
        var waveManager = FindObjectOfType<WaveManager>();
        waveManager.OnUnitSpawn += OnUnitSpawn;
    }

    private void OnGameRestart()
    {
        CurrentValue = startingResourceValue;
    }

    private void OnUnitSpawn(EnemyUnit unit)
    {
        // This subscribes once per spawned enemy, and the amount added is read from that enemy
        // when it is killed.
        unit.OnKilled += (enemy) =>
        {
            CurrentValue += enemy.ResourceValue;
        };
    }

    // Consume particular amount of resources, returns if able to consume those resources
    public bool ConsumeResources(int value)
    {
        // Spending exactly the current amount is allowed and leaves 0. With 10 held, a request for
        // 12 returns false and changes nothing.
        if (value > CurrentValue)
        {
            return false;
        }

        CurrentValue -= value;
        return true;
    }

    // Add resources
    public void AddResources(int value)
    {
        CurrentValue += value;
    }
}
