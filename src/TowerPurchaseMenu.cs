using UnityEngine;


/// <summary>
/// The panel a platform opens when empty. Buying pays the cost up front and sends the dropship to
/// build; a canceled build is refunded and the platform cleared.
/// </summary>
public class TowerPurchaseMenu : MonoBehaviour {
    [SerializeField]
    GameObject menu = null;
    [SerializeField]
    Tower[] towers = null;

    static TowerPurchaseMenu instance;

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

    public static void BeginTowerSelection (TowerPlatform platform) {
        instance.platform = platform;
        instance.menu.SetActive(true);
        IsShowing = true;
    }

    /// <summary>
    /// When resources are short nothing happens and the menu stays open.
    /// </summary>
    public void BuyTower (int index) {
        var tower = towers[index];
        if (!resourceManager.ConsumeResources(tower.BuildCost)) {
            return;
        }

        dropship.CommandPlaceTower(platform, tower, canceledPlatform => {
            resourceManager.AddResources(tower.BuildCost);
            canceledPlatform.RemovePotentialTower();
            canceledPlatform.RemoveTower();
        });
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
