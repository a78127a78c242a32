using System;
using UnityEngine;

/// <summary>
/// Walks the path at moveSpeed. Killed or at the base, it fires the matching event and is
/// destroyed.
/// </summary>
[RequireComponent(typeof(SplineWalker))]
public class EnemyUnit : MonoBehaviour
{
    [SerializeField]
    private float health = 1f;

    [SerializeField]
    private float moveSpeed = 1f;

    [SerializeField]
    private int damageToBase = 1;

    [SerializeField]
    private int resourceValue = 1;

    private SplineWalker walker;

    // Time.time at which the current slow ends
    private float slowEndTime;

    public Action<EnemyUnit> OnReachBase { get; set; }

    public Action<EnemyUnit> OnKilled { get; set; }

    public int DamageToBase => damageToBase;

    public int ResourceValue => resourceValue;

    public float Health => health;

    public void Initialize(BezierDistanceSpline path)
    {
        walker = GetComponent<SplineWalker>();
        walker.Initialize(path, moveSpeed, OnReachEnd);
    }

    private void Update()
    {
        // Once the slow has ended the walker is set back to moveSpeed every frame.
        if (Time.time > slowEndTime)
        {
            walker.SetMoveSpeed(moveSpeed);
        }
    }

    /// <summary>
    /// Deals at most the remaining health and returns what was dealt. Destroy is deferred, so a
    /// dead unit can still be hit this frame; it deals 0 and is not killed again.
    /// </summary>
    public float TakeDamage(float damage)
    {
        if (health <= 0)
        {
            return 0f;
        }

        float damageDealt = Mathf.Min(damage, health);
        health -= damageDealt;

        if (health <= 0)
        {
            OnKilled?.Invoke(this);
            Destroy(gameObject);
        }

        return damageDealt;
    }

    /// <summary>
    /// A new slow replaces the current one: 0.5 for 2 s walks at half speed for 2 s from now.
    /// </summary>
    public void AddSlow(float slow, float duration)
    {
        slowEndTime = Time.time + duration;
        walker.SetMoveSpeed(moveSpeed * (1f - slow));
    }

    private void OnReachEnd()
    {
        OnReachBase?.Invoke(this);
        Destroy(gameObject);
    }
}
