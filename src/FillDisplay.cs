using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Shows a fill percent in an Image. With a target it stays over the target's screen position.
/// </summary>
public class FillDisplay : MonoBehaviour {
    [SerializeField]
    Image fillImage = null;

    IFillable fillable;
    Transform target;


    public void Initialize (IFillable fillable, Transform target) {
        this.fillable = fillable;
        this.target = target;
        gameObject.SetActive(true);
    }

    public void Deactivate () {
        gameObject.SetActive(false);
    }

    void Update () {
        fillImage.fillAmount = fillable.GetFillPercent();

        if (target) {
            transform.position = Camera.main.WorldToScreenPoint(target.position);
        }
    }
}
