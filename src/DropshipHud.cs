using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Shows the dropship's energy and one icon per command, the running one first, until the command
/// completes or is canceled.
/// </summary>
public class DropshipHud : MonoBehaviour {
    [SerializeField]
    DropshipAbilityButton[] abilityButtons = null;
    [SerializeField]
    Image energyFill = null;
    [SerializeField]
    Image[] commandSlots = null;

    List<DropshipCommand> commands = new List<DropshipCommand>();

    public Dropship Dropship { get; private set; }


    void Awake () {
        Dropship = FindObjectOfType<Dropship>();
        Dropship.OnNewCommandEnqueued += OnNewCommandEnqueued;
        Game.OnGameRestart += OnGameRestart;
    }

    void OnDestroy () {
        Game.OnGameRestart -= OnGameRestart;
    }

    // Dropship.Abilities is filled in the dropship's Awake, so the buttons wait for Start.
    void Start () {
        for (int i = 0; i < abilityButtons.Length; i++) {
            abilityButtons[i].Initialize(this, i);
        }
    }

    // A restart drops queued commands without canceling them, so the list is cleared here.
    void OnGameRestart () {
        commands.Clear();
        RefreshCommandSlots();
    }

    void Update () {
        energyFill.fillAmount = Dropship.CurrentEnergyPercent;
    }

    void OnNewCommandEnqueued (DropshipCommand command) {
        commands.Add(command);
        command.OnCommandComplete += () => RemoveCommand(command);
        command.OnCommandCanceled += () => RemoveCommand(command);
        RefreshCommandSlots();
    }

    void RemoveCommand (DropshipCommand command) {
        commands.Remove(command);
        RefreshCommandSlots();
    }

    void RefreshCommandSlots () {
        for (int i = 0; i < commandSlots.Length; i++) {
            commandSlots[i].gameObject.SetActive(i < commands.Count);
            if (i < commands.Count) {
                commandSlots[i].sprite = commands[i].Icon;
            }
        }
    }

    public void CancelCommand (int slotIndex) {
        if (slotIndex < commands.Count) {
            Dropship.CancelCommand(commands[slotIndex]);
        }
    }

    public void ToggleAbility (DropshipAbility ability) {
        ability.ToggleActive();
    }
}
