/*
 * Gives the camera a box collider's world bounds, then removes the object holding it.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class CameraBounds : MonoBehaviour
{
    public Bounds GetBoundsAndDestroy()
    {
        Destroy(gameObject);
        // Destroy takes effect at the end of the frame, so the collider can still be read here.
        return GetComponent<BoxCollider>().bounds;
    }
}
