/*
 * Binds a HUD button to one of the ship's abilities by index, showing the ability's icon and an
 * activated marker that follows OnActiveChange.
 */
using UnityEngine;
using UnityEngine.UI;


public class DropshipAbilityButton : MonoBehaviour {
    const float delayBetweenTaps = 0.3f;

    [SerializeField]
    Image abilityIcon = null;
    [SerializeField]
    GameObject activatedDisplay = null;

    DropshipHud dropshipHud;
    DropshipAbility ability;
    float nextUsableTime;


    public void Initialize (DropshipHud dropshipHud, int abilityIndex) {
        this.dropshipHud = dropshipHud;
        ability = dropshipHud.Dropship.Abilities[abilityIndex];
        abilityIcon.sprite = ability.AbilityIcon;

        ability.OnActiveChange += OnActiveChange;

        OnActiveChange(ability.IsActive);
    }

    void OnActiveChange (bool isActive) {
        activatedDisplay.SetActive(isActive);
        // Every state change, including the initial sync in Initialize, blocks taps for 0.3
        // seconds, so a quick double tap cannot toggle twice.
        nextUsableTime = Time.time + delayBetweenTaps;
    }

    public void ToggleAbility () {
        if (Time.time >= nextUsableTime) {
            dropshipHud.ToggleAbility(ability);
        }
    }
}
