/*
 * Shows a ground marker of a given size while an ability is being aimed. BeginDisplayMode scales
 * and shows it, Update moves it to the ground point under the held left mouse button within 400
 * units, and EndDisplayMode hides it and returns where it ended.
 */
using UnityEngine;


public class DropshipAbilityDisplay : MonoBehaviour {
    const float terrainRayDist = 400f;

    [SerializeField]
    GameObject display = null;
    [SerializeField]
    LayerMask groundLayer = 0;


    void Awake () {
        EndDisplayMode();
    }

    public void BeginDisplayMode (float size) {
        display.transform.localScale = new Vector3(size, size, size);
        // Parked far below the level until the first ground hit; with no hit, EndDisplayMode
        // returns this parked point.
        MoveToPosition(new Vector3(0f, -1000, 0f));
        display.SetActive(true);
    }

    void Update () {
        if (!display.activeSelf) {
            return;
        }

        if (Input.GetMouseButton(0)) {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, terrainRayDist, groundLayer, QueryTriggerInteraction.Ignore)) {
                MoveToPosition(hit.point);
            }
        }
    }

    public Vector3 EndDisplayMode () {
        display.SetActive(false);

        return display.transform.position;
    }

    void MoveToPosition (Vector3 position) {
        display.transform.position = position;
    }
}
