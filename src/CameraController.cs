/*
 * Moves the camera across the XZ plane when the user drags with one touch or the mouse, and
 * changes its field of view when two fingers pinch. Panning is clamped to bounds taken once from
 * the scene's CameraBounds in Start. Game flags turn input on and off, and the controller sets
 * Game.IsDraggingCamera. Position and field of view go back to the values captured in Awake
 * whenever the game restarts.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour
{
    // Min distance for dragging to take effect
    private const float MIN_PAN_DIST = 15;

    // Mouse position last frame
    private Vector3 lastInputPos;

    // Initial position of mouse when touch began
    private Vector3 initialPanPos;

    // Bounds of the level the camera can travel in
    private Bounds cameraBounds;

    // Camera reference
    private new Camera camera;

    // Whether zoom mode is on
    private bool isZoomMode;

    // Start position of camera
    private Vector3 startPos;

    // Start FOV of camera
    private float startZoom;

    // ------- Camera Panning --------

    [Header("Camera Panning")]

    [SerializeField]
    private float movementScaler = 1f;

    [SerializeField]
    private bool invertMovement = true;

    // ------- Camera Zooming --------

    [Header("Camera Zooming")]

    [SerializeField]
    private float minZoomFov = 25;

    [SerializeField]
    private float maxZoomFov = 60;

    [SerializeField]
    private float zoomScalar = 1f;

    private void Awake()
    {
        camera = GetComponent<Camera>();

        startPos = transform.position;
        startZoom = camera.fieldOfView;
        Game.OnGameRestart += OnGameRestart;
    }

    private void OnDestroy()
    {
        Game.OnGameRestart -= OnGameRestart;
    }

    private void Start()
    {
        if (this.invertMovement)
        {
            // Flipping the sign makes the scene follow the finger instead of the camera. It is
            // applied once, in Start.
            this.movementScaler *= -1;
        }

        FetchCameraBounds();
    }

    private void OnGameRestart()
    {
        this.transform.position = startPos;
        this.camera.fieldOfView = startZoom;
    }

    private void Update()
    {
        if (!Game.CanUserInteract || !Game.CanDragCamera)
        {
            return;
        }

        // Two touches always mean zoom. isZoomMode then blocks panning until every touch lifts, so
        // lifting one finger of a pinch does not make the camera jump.
        if (Input.touchCount == 2)
        {
            UpdateZooming();
        }
        else if ((Input.touchCount == 1 || Input.GetMouseButton(0)) && !isZoomMode)
        {
            UpdatePanning();
        }
        else if (Input.touchCount == 0)
        {
            // This clears the zoom mode and the drag flag once nothing touches the screen.
            isZoomMode = false;
            Game.IsDraggingCamera = false;
        }
    }

    private void UpdatePanning()
    {
        if (Input.GetMouseButtonDown(0))
        {
            lastInputPos = Input.mousePosition;
            initialPanPos = lastInputPos;
        }
        else if (Input.GetMouseButton(0))
        {
            // The delta is in viewport units, where a drag across the full screen width gives 1
            // before scaling. Screen y is mapped onto world z.
            var delta = Camera.main.ScreenToViewportPoint(Input.mousePosition - lastInputPos);
            var movement = new Vector3(delta.x * this.movementScaler, 0, delta.y * this.movementScaler);

            // The drag flag is raised only after the pointer has moved more than 15 pixels from
            // the press. Until then, a tap does not count as a camera drag.
            if (!Game.IsDraggingCamera && Vector3.Distance(Input.mousePosition, initialPanPos) > MIN_PAN_DIST)
            {
                Game.IsDraggingCamera = true;
            }
            transform.Translate(movement, Space.World);

            RestrictCameraToBounds();

            lastInputPos = Input.mousePosition;
        }
    }

    private void UpdateZooming()
    {
        Game.IsDraggingCamera = true;
        isZoomMode = true;

        var touchZero = Input.GetTouch(0);
        var touchOne = Input.GetTouch(1);

        var lastTouchZeroPos = touchZero.position - touchZero.deltaPosition;
        var lastTouchOnePos = touchOne.position - touchOne.deltaPosition;

        float lastTouchDist = (lastTouchZeroPos - lastTouchOnePos).magnitude;
        float touchDist = (touchZero.position - touchOne.position).magnitude;

        var deltaDist = lastTouchDist - touchDist;

        // Fingers that move closer give a positive deltaDist, which widens the field of view and
        // so zooms out. Going from 200 to 180 pixels apart adds 20 × zoomScalar × deltaTime,
        // clamped between minZoomFov and maxZoomFov.
        camera.fieldOfView = Mathf.Clamp(
            camera.fieldOfView + (deltaDist * this.zoomScalar * touchOne.deltaTime),
            this.minZoomFov,
            this.maxZoomFov);
    }

    private void FetchCameraBounds()
    {
        this.cameraBounds = FindObjectOfType<CameraBounds>().GetBoundsAndDestroy();
    }

    private void RestrictCameraToBounds()
    {
        var camPos = this.transform.position;
        // Height is set to the bounds' centre, so only the X and Z position is tested against the
        // box.
        camPos.y = this.cameraBounds.center.y;

        if (this.cameraBounds.Contains(camPos))
        {
            return;
        }

        // ClosestPoint pulls the position back onto the box, and the camera's real height is then
        // put back.
        camPos = this.cameraBounds.ClosestPoint(camPos);
        camPos.y = this.transform.position.y;

        this.transform.position = camPos;
    }
}
