using UnityEngine;


/// <summary>
/// While on, the dropship builds buildMultiplier times as fast.
/// </summary>
public class BuildBoostAbility : DropshipAbility {
    [SerializeField]
    float buildMultiplier = 2f;


    public override void ToggleActive () {
        base.ToggleActive();
        dropship.BuildBoostMultiplier = IsActive ? buildMultiplier : 1f;
    }
}
