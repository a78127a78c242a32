using System;
using UnityEngine;

/// <summary>
/// Moves at moveSpeed through the distance points of a BezierDistanceSpline, interpolating between
/// consecutive samples. It does nothing until Initialize is called.
/// </summary>
public class SplineWalker : MonoBehaviour
{
    // Speed the walker moves at
    private float moveSpeed;

    // Spline this walker will run along
    private BezierDistanceSpline spline;

    // Callback for when the walker reaches the end of the spline
    private Action onReachEnd;

    // The distance between points in the distance spline
    private float distanceBetweenPoints;

    // The distance we've moved between two points in the distance spline
    private float distanceMovedTowardsTarget;

    // The total distance traveled towards the target
    private float totalDistanceMoved;

    // Start position, towards the target
    private Vector3 beginPosition;

    // End position, the target
    private Vector3 targetPosition;

    // Begin direction, towards the target
    private Vector3 beginDirection;

    // Target direction, the target
    private Vector3 targetDirection;

    // Index of the current target position
    private int targetIndex;

    public void Initialize(BezierDistanceSpline spline, float moveSpeed, Action onReachEnd)
    {
        this.moveSpeed = moveSpeed;
        this.spline = spline;
        this.onReachEnd = onReachEnd;

        targetIndex = 0;
        targetPosition = spline.GetDistancePointAtIndex(0);
        targetDirection = spline.GetDistanceDirectionAtIndex(0);
        distanceMovedTowardsTarget = 0f;
        totalDistanceMoved = 0f;
        distanceBetweenPoints = 0f;

        // After this call, point 0 is the begin position and point 1 is the first target.
        GoToNextPoint();
    }

    public void SetMoveSpeed(float moveSpeed) => this.moveSpeed = moveSpeed;

    private void Update()
    {
        if (!spline)
        {
            return;
        }

        // Update distance moved
        float distMovedSinceLastFrame = Time.deltaTime * moveSpeed;
        distanceMovedTowardsTarget += distMovedSinceLastFrame;
        totalDistanceMoved += distMovedSinceLastFrame;

        // Go to next position if necessary
        if (distanceMovedTowardsTarget >= distanceBetweenPoints)
        {
            // Only one point is advanced per frame. If a frame covers more than one segment, t
            // passes 1 and the lerp clamps at the target.
            GoToNextPoint();
        }

        // Lerp to position and direction
        float t = distanceMovedTowardsTarget / distanceBetweenPoints;
        transform.position = Vector3.Lerp(beginPosition, targetPosition, t);

        // A zero target direction is skipped so forward is never set toward zero.
        if (targetDirection != Vector3.zero)
        {
            transform.forward = Vector3.Lerp(beginDirection, targetDirection, t);
        }
    }

    private void GoToNextPoint()
    {
        ++targetIndex;
        if (targetIndex >= spline.DistancePointCount)
        {
            // This makes t equal 1 in this frame's lerp, so the walker lands exactly on the last
            // point. Clearing spline stops further updates.
            distanceMovedTowardsTarget = distanceBetweenPoints;
            spline = null;
            onReachEnd?.Invoke();
            return;
        }

        beginPosition = targetPosition;
        targetPosition = spline.GetDistancePointAtIndex(targetIndex);

        beginDirection = targetDirection;
        targetDirection = spline.GetDistanceDirectionAtIndex(targetIndex);

        // Leftover distance carries into the next segment so speed stays constant across samples.
        // For example, moving 1.3 along a 1.0 segment starts the next one at 0.3.
        distanceMovedTowardsTarget = Mathf.Max(0f, distanceMovedTowardsTarget - distanceBetweenPoints);

        distanceBetweenPoints = Vector3.Distance(beginPosition, targetPosition);
    }

    public float GetSplineWalkedPercent()
    {
        // Returns 1 once the end is reached or before Initialize, since spline is null in both
        // cases.
        if (!spline)
        {
            return 1f;
        }

        return totalDistanceMoved / this.spline.TotalDist;
    }

    public float GetSplineDistRemaining()
    {
        // With no spline (finished or not yet initialized), this reports the largest possible
        // remaining distance.
        if (!spline)
        {
            return float.MaxValue;
        }

        return Mathf.Max(spline.TotalDist - totalDistanceMoved, 0f);
    }
}
