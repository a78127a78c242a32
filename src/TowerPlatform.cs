/*
 * Manages one build spot: a click opens the purchase or upgrade menu, and the ship's build command
 * calls BeginPlacePotentialTower and later FinishPlacePotentialTower. A potential tower is a
 * preview instance that, once finished, becomes CurrentTower and replaces the old one. Each finish
 * logs an analytics event, raises the tier, applies a tier material to the platform's meshes, adds
 * the cost to the running total and raises OnTowerAdded. A restart clears the preview, the tower
 * and the pending-upgrade flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;


public class TowerPlatform : MonoBehaviour {
    [SerializeField]
    Transform towerPlacementLocation = null;
    [SerializeField]
    Animator towerAnimator = null;
    [SerializeField]
    Sfx activateSfx = null;
    [SerializeField]
    GameObject selectedDisplay = null;
    [SerializeField]
    Material[] tierMaterials = null;
    /// <summary>
    /// After a finish, the material index shown is one less than currentTier: the first tower shows
    /// tierMaterials[0] and leaves currentTier at 1.
    /// </summary>
    int currentTier = 0;

    static int keyHash_open = Animator.StringToHash("Open");

    public Action<Tower> OnTowerAdded { get; set; }
    public Action<Tower> OnTowerRemoved { get; set; }
    public Tower CurrentTower { get; private set; }
    public Tower PotentialTower { get; private set; }
    public int TotalMoneySpentOnTowers { get; private set; }
    public int CurrentTier => currentTier;

    public bool IsPendingUpgrade { get; set; }
    public bool IsInUse { get; private set; }
    public Vector3 TowerPlacementPosition {
        get { return towerPlacementLocation.position; }
    }

    void Awake () {
        Game.OnGameRestart += OnGameRestart;
        HideSelectedDisplay();
    }

    void OnDestroy () {
        Game.OnGameRestart -= OnGameRestart;
    }

    private void OnGameRestart () {
        RemovePotentialTower();
        RemoveTower();
        HideSelectedDisplay();
        IsPendingUpgrade = false;
    }

    /// <summary>
    /// Ignored while interaction is blocked, the camera is being dragged, a tower menu is open, the
    /// pointer is over UI or a preview is being built. Otherwise an occupied platform opens the
    /// upgrade menu and an empty one the purchase menu, and both mark the platform as selected.
    /// </summary>
    void OnMouseUp () {
        if (!Game.CanUserInteract ||
            Game.IsDraggingCamera ||
            TowerPurchaseMenu.IsShowing ||
            TowerUpgradeMenu.IsShowing ||
            IsInvalidInput()) {
            return;
        }

        if (PotentialTower) { // Potential tower is being placed, do nothing
            return;
        }
        if (IsInUse) {
            TowerUpgradeMenu.ShowUpgradeMenu(this);
            selectedDisplay.SetActive(true);
        } else { // Nothing is there, show options to place something
            TowerPurchaseMenu.BeginTowerSelection(this);
            selectedDisplay.SetActive(true);
        }
    }

    public void HideSelectedDisplay () {
        selectedDisplay.SetActive(false);
    }

    public void DisplayPotentialTower (Tower towerPrefab) {
        RemovePotentialTower();

        PotentialTower = PrefabFactory.GetPrefab(
            towerPrefab,
            towerPlacementLocation,
            true
        );
    }

    public void RemovePotentialTower () {
        if (PotentialTower) {
            PotentialTower.gameObject.SetActive(false);
            PotentialTower = null;
        }
    }

    /// <summary>
    /// Drops the preview and shows the existing tower again in its placed state, undoing what
    /// BeginPlacePotentialTower did to it; CurrentTower must be set.
    /// </summary>
    public void CancelTowerUpgrade () {
        RemovePotentialTower();
        IsPendingUpgrade = false;

        CurrentTower.Place();
        CurrentTower.ToggleVisibility(true);
    }

    /// <summary>
    /// Resets to an empty platform: tier 0 and so tierMaterials[0], money spent 0, and the open
    /// animation off.
    /// </summary>
    public void RemoveTower () {
        RemoveTowerDisplay();
        towerAnimator.SetBool(keyHash_open, false);
        IsInUse = false;
        TotalMoneySpentOnTowers = 0;
        currentTier = 0;
        UpdateTierDisplay();
    }

    void RemoveTowerDisplay () {
        if (CurrentTower) {
            if (OnTowerRemoved != null) {
                OnTowerRemoved(CurrentTower);
            }

            CurrentTower.gameObject.SetActive(false);
            CurrentTower = null;
        }
    }

    /// <summary>
    /// An existing tower is hidden and put into placement mode while the preview takes its place.
    /// IsInUse is set at once, before the build finishes.
    /// </summary>
    public void BeginPlacePotentialTower (Tower towerPrefab) {
        if (CurrentTower) { // Currently has a tower, show it while we place our new one

            CurrentTower.ToggleVisibility(false);
            CurrentTower.GoToPlacementMode();
        }

        RemovePotentialTower();
        DisplayPotentialTower(towerPrefab);
        IsInUse = true;
    }

    public void FinishPlacePotentialTower () {
        if (!PotentialTower) {
            Debug.LogError("Attempted to place a tower when there was no tower to place");
            return;
        }

        var eventType = IsPendingUpgrade ? "towerUpgrade" : "towerPurchaes";
        Analytics.CustomEvent(eventType, new Dictionary<string, object>
        {
            { "tower", PotentialTower.TowerName },
            { "level", LevelUnlocker.GetCurrentLevel() },
            { "wave", WaveManager.CurrentWaveNumber }
        });

        RemoveTowerDisplay();
        towerAnimator.SetBool(keyHash_open, true);
        
        CurrentTower = PotentialTower;
        PotentialTower = null;
        // Materials are chosen before the increment: going from tier 1, index 1 is shown and
        // currentTier becomes 2.
        UpdateTierDisplay();
        currentTier += 1;

        CurrentTower.Place();
        SfxManager.Play(activateSfx);

        IsInUse = true;
        IsPendingUpgrade = false;
        TotalMoneySpentOnTowers += CurrentTower.BuildCost;

        if (OnTowerAdded != null) {
            OnTowerAdded(CurrentTower);
        }
    }

    void UpdateTierDisplay () {
        var meshRenderers = towerAnimator.GetComponentsInChildren<MeshRenderer>();
        foreach (var renderer in meshRenderers) {
            renderer.material = tierMaterials[currentTier];
        }
    }

    /// <summary>
    /// When touches are present, only a touch that ends over UI counts, checked per finger; without
    /// touches, the mouse pointer is checked.
    /// </summary>
    bool IsInvalidInput () {
        // If we're on a mobile platform, and we're interacting with
        // any of the touches, make sure we're not hitting the UI
        if (Input.touchCount > 0) {
            foreach (var touch in Input.touches) {
                if (touch.phase == TouchPhase.Ended &&
                    EventSystem.current.IsPointerOverGameObject(touch.fingerId)) {
                                return true;
                }
            }

            return false;
        }

        return EventSystem.current.IsPointerOverGameObject();
    }

    /// <summary>
    /// Places the tower at once, then redoes the tier: tierNumber 3 shows tierMaterials[2] and
    /// leaves currentTier at 3, replacing the single step made by FinishPlacePotentialTower.
    /// </summary>
    public void LoadTowerFromPrefab (Tower towerPrefab, int tierNumber) {
        BeginPlacePotentialTower(towerPrefab);
        FinishPlacePotentialTower();

        currentTier = tierNumber - 1;
        UpdateTierDisplay();
        currentTier += 1;
    }
}
