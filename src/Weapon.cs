using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Hits one enemy in range every fireInterval seconds. It fires only while enabled, so a tower in
/// placement mode holds fire.
/// </summary>
public class Weapon : MonoBehaviour
{
    [SerializeField]
    private float range = 5f;

    [SerializeField]
    private float damage = 1f;

    [SerializeField]
    private float fireInterval = 1f;

    [SerializeField]
    private TargetSelectionMode targetSelectionMode;

    // Time.time at which each enemy in range entered it
    private readonly Dictionary<EnemyUnit, float> enemiesInRange = new Dictionary<EnemyUnit, float>();

    private float nextFireTime;

    // Passes the target and the share of the weapon's damage dealt: 0.5 when a hit of 10 only
    // had 5 health left to take.
    public Action<EnemyUnit, float> OnDamagedTarget { get; set; }

    private void Update()
    {
        UpdateEnemiesInRange();

        if (Time.time < nextFireTime)
        {
            return;
        }

        var target = GetTarget();
        if (!target)
        {
            return;
        }

        float damageDealt = target.TakeDamage(damage);
        OnDamagedTarget?.Invoke(target, damageDealt / damage);
        nextFireTime = Time.time + fireInterval;
    }

    private void UpdateEnemiesInRange()
    {
        foreach (var enemy in enemiesInRange.Keys.Where(e => !e || !IsInRange(e)).ToList())
        {
            enemiesInRange.Remove(enemy);
        }

        foreach (var enemy in FindObjectsOfType<EnemyUnit>())
        {
            if (IsInRange(enemy) && !enemiesInRange.ContainsKey(enemy))
            {
                enemiesInRange.Add(enemy, Time.time);
            }
        }
    }

    private bool IsInRange(EnemyUnit enemy) =>
        Vector3.Distance(transform.position, enemy.transform.position) <= range;

    private EnemyUnit GetTarget()
    {
        if (targetSelectionMode == TargetSelectionMode.ClosestToBase)
        {
            return enemiesInRange.Keys
                .OrderBy(e => e.GetComponent<SplineWalker>().GetSplineDistRemaining())
                .FirstOrDefault();
        }

        return enemiesInRange
            .OrderBy(a => a.Value)
            .Select(a => a.Key)
            .FirstOrDefault();
    }
}
