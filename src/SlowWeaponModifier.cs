/*
 * Makes a weapon slow the enemies it damages: Awake subscribes to the weapon's damage event, and
 * each hit applies a slow scaled by the damage fraction.
 */
using UnityEngine;

[RequireComponent(typeof(Weapon))]
public class SlowWeaponModifier : MonoBehaviour
{
    [Tooltip("Percentage of slow, so 0 is no slow, 1 will make the unit unable to move")]
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float slowPercentage; //How much this will slow units 

    [SerializeField]
    private float slowDuration; //How long between slow and slow end

    void Awake()
    {
        var weapon = GetComponent<Weapon>();
        weapon.OnDamagedTarget += OnWeaponDamagedTarget;
    }

    void OnWeaponDamagedTarget(EnemyUnit unit, float percentageDamageDone)
    {
        // Partial damage scales the slow: slowPercentage 0.5 at 0.4 damage gives 0.2, while 1.0 or
        // more applies the full value.
        var slow = percentageDamageDone < 1.0f ? slowPercentage * percentageDamageDone : slowPercentage;
        unit.AddSlow(slow, slowDuration);
    }
}
