/*
 * Base for ship abilities that count as on while their GameObject is active. Unity runs Update
 * only on active objects, so energyPerSecond is drained from the ship found in Awake only while
 * the ability is on, and it switches itself off once ConsumeEnergy reports empty. ToggleActive
 * flips the object and tells OnActiveChange the new state, and a game restart switches the ability
 * off.
 */
using System;
using UnityEngine;


public abstract class DropshipAbility : MonoBehaviour {
    [SerializeField]
    Sprite abilityIcon;
    [SerializeField]
    float energyPerSecond = 5f;

    protected Dropship dropship;

    public Action<bool> OnActiveChange { get; set; }
    
    public Sprite AbilityIcon {
        get { return abilityIcon; }
    }

    public bool IsActive {
        get { return gameObject.activeSelf; }
    }


    void Awake () {
        Game.OnGameRestart += Deactivate;
        dropship = FindObjectOfType<Dropship>();
    }

    void OnDestroy () {
        Game.OnGameRestart -= Deactivate;
    }

    void Update () {
        var isPowered = dropship.ConsumeEnergy(Time.deltaTime * energyPerSecond);
        if (!isPowered) {
            Deactivate();
        }
    }

    public virtual void ToggleActive () {
        gameObject.SetActive(!IsActive);

        if (OnActiveChange != null) {
            OnActiveChange(IsActive);
        }
    }

    void Deactivate () {
        if (IsActive) {
            ToggleActive();
        }
    }
}
