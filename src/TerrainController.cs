using UnityEngine;
using UnityEngine.EventSystems;

public class TerrainController : MonoBehaviour
{
    [SerializeField]
    Sprite dropshipMoveIcon;

    Dropship dropship;
    ParticleSystem moveDisplay;

    /// <summary>
    /// This needs a Dropship in the scene. One move display is created here and reused for every
    /// command.
    /// </summary>
    void Awake()
    {
        dropship = FindObjectOfType<Dropship>();
        moveDisplay = Instantiate(dropship.MoveDisplayPrefab); //Create a new display object
        moveDisplay.transform.SetParent(transform);
        moveDisplay.Stop();
    }
    void OnMouseUp()
    {
        if (!Game.CanUserInteract || Game.IsDraggingCamera || TowerPurchaseMenu.IsShowing || TowerUpgradeMenu.IsShowing)
        {
            return;
        }
        if (IsInvalidInput())
        {
            return;
        }

        RaycastHit hit;
        var inputRay = Camera.main.ScreenPointToRay(Input.mousePosition); //Get where we hit on the terrain in world space
        // Hits beyond 300 units are ignored, and a miss sends no command.
        if (Physics.Raycast(inputRay, out hit, 300))
        {
            dropship.CommandMoveToPoint(hit.point, dropshipMoveIcon);

            // Stopping first restarts the effect even when it is still playing.
            moveDisplay.Stop();
            // Lifts the effect 0.2 units off the surface and turns it to face outward.
            moveDisplay.transform.position = hit.point + hit.normal * 0.2f;
            moveDisplay.transform.forward = hit.normal;
            moveDisplay.Play();
        }
    }

    /// <summary>
    /// With any touches, only a touch ending over the UI blocks the move. Otherwise the mouse
    /// pointer is checked.
    /// </summary>
    bool IsInvalidInput()
    {
        /* Prevent moving when the user clicks on the UI */
        if (Input.touchCount > 0)
        {
            foreach (var touch in Input.touches) //Check to see if any touches ended over UI
            {
                if (touch.phase == TouchPhase.Ended && EventSystem.current.IsPointerOverGameObject(touch.fingerId))
                {
                    return true; //if it did find a positive touch
                }

            }
            return false; //if no touches were found
        }

        return EventSystem.current.IsPointerOverGameObject();
    }
}
