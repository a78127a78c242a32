using UnityEngine;


/// <summary>
/// The panel a platform in use opens. An upgrade is paid up front and built by the dropship; a
/// canceled upgrade is refunded and the current tower restored.
/// </summary>
public class TowerUpgradeMenu : MonoBehaviour {
    [SerializeField]
    GameObject menu = null;

    static TowerUpgradeMenu instance;

    ResourceManager resourceManager;
    Dropship dropship;
    TowerPlatform platform;

    public static bool IsShowing { get; private set; }


    void Awake () {
        instance = this;
        resourceManager = FindObjectOfType<ResourceManager>();
        dropship = FindObjectOfType<Dropship>();
        Game.OnGameRestart += Close;
        Close();
    }

    void OnDestroy () {
        Game.OnGameRestart -= Close;
    }

    public static void ShowUpgradeMenu (TowerPlatform platform) {
        instance.platform = platform;
        instance.menu.SetActive(true);
        IsShowing = true;
    }

    /// <summary>
    /// Does nothing at the last tier or when resources are short.
    /// </summary>
    public void Upgrade () {
        var tower = platform.CurrentTower.UpgradeTower;
        if (!tower || !resourceManager.ConsumeResources(tower.BuildCost)) {
            return;
        }

        platform.IsPendingUpgrade = true;
        dropship.CommandPlaceTower(platform, tower, canceledPlatform => {
            resourceManager.AddResources(tower.BuildCost);
            canceledPlatform.CancelTowerUpgrade();
        });
        Close();
    }

    public void Sell () {
        resourceManager.AddResources(platform.TotalMoneySpentOnTowers);
        platform.RemoveTower();
        Close();
    }

    public void Close () {
        menu.SetActive(false);
        IsShowing = false;

        if (platform) {
            platform.HideSelectedDisplay();
        }
    }
}
