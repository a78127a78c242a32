using UnityEngine;


/// <summary>
/// While on, the dropship flies speedMultiplier times as fast.
/// </summary>
public class SpeedBoostAbility : DropshipAbility {
    [SerializeField]
    float speedMultiplier = 2f;


    public override void ToggleActive () {
        base.ToggleActive();
        dropship.SpeedBoostMultiplier = IsActive ? speedMultiplier : 1f;
    }
}
