/*
 * Tracks the base's hit points. They are set back to the serialized maximum on wake and on each
 * game restart, and lowered whenever a spawned enemy reaches the base. Every write through
 * CurrentHp raises OnHpChange, even when the value is unchanged.
 */
using System;
using UnityEngine;

public class Base : MonoBehaviour
{
    // Current base HP
    private int _currentHp;

    // Initial HP
    [SerializeField]
    private int hp = 1;

    // Invoked when hp has been changed.
    public Action OnHpChange { get; set; }

    public int CurrentHp
    {
        get
        {
            return _currentHp;
        }
        set
        {
            _currentHp = value;
            OnHpChange?.Invoke();
        }
    }

    public int MaxHp => hp;

    private void Awake()
    {
        Game.OnGameRestart += OnGameRestart;

        // Calling it directly here fills HP before the game has raised any restart.
        OnGameRestart();
    }

    private void OnDestroy()
    {
        Game.OnGameRestart -= OnGameRestart;
    }

    private void Start()
    {
        FindObjectOfType<WaveManager>().OnUnitSpawn += OnUnitSpawn;
    }

    private void OnGameRestart()
    {
        CurrentHp = hp;
    }

    private void OnUnitSpawn(EnemyUnit unit)
    {
        // The enemy's own DamageToBase is read when it arrives, not when it spawns.
        unit.OnReachBase += (enemy) => TakeDamage(enemy.DamageToBase);
    }

    private void TakeDamage(int damage)
    {
        // Clamped at zero: with 3 HP and 5 damage, HP becomes 0 rather than -2, and the zero check
        // then fires.
        CurrentHp = Mathf.Max(CurrentHp - damage, 0);

        if (CurrentHp == 0)
        {
            DestroyBase();
        }
    }

    private void DestroyBase()
    {
    }
}
