using UnityEngine;


/// <summary>
/// Each time it is enabled, also when the pool hands it out again, the tower starts as a visible
/// preview in placement mode; Place turns its weapon on.
/// </summary>
public class Tower : MonoBehaviour {
    [SerializeField]
    Sprite icon = null;
    [SerializeField]
    float buildTime = 1f;
    [SerializeField]
    string towerName = null;
    [SerializeField]
    int buildCost = 0;
    [SerializeField]
    Tower upgradeTower = null;

    public Sprite Icon {
        get { return icon; }
    }
    public float BuildTime {
        get { return buildTime; }
    }
    public string TowerName {
        get { return towerName; }
    }
    public int BuildCost {
        get { return buildCost; }
    }
    // The tower this one upgrades into, null at the last tier
    public Tower UpgradeTower {
        get { return upgradeTower; }
    }


    void OnEnable () {
        ToggleVisibility(true);
        GoToPlacementMode();
    }

    public void Place () {
        GetComponent<Weapon>().enabled = true;
    }

    public void GoToPlacementMode () {
        GetComponent<Weapon>().enabled = false;
    }

    public void ToggleVisibility (bool isVisible) {
        foreach (var renderer in GetComponentsInChildren<Renderer>()) {
            renderer.enabled = isVisible;
        }
    }
}
