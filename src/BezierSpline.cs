/*
 * Stores a chain of cubic Bezier curves as one point array. Anchors sit at indices 0, 3, 6 and so
 * on, with two handles between each pair of anchors, and there is one mode per anchor. Edits go
 * through SetControlPoint and SetControlPointMode, which move handles together with their anchor
 * and reshape the opposite handle to keep the anchor's mode. GetPoint and GetVelocity map a global
 * t in [0,1] onto one curve and return world-space results.
 */
using UnityEngine;
using System;

public class BezierSpline : MonoBehaviour
{
    [SerializeField]
    private Vector3[] points;

    [SerializeField]
    private BezierControlPointMode[] modes;

    public void Reset ()
    {
        // The default is one curve: two anchors with two handles between them, and one mode per
        // anchor.
        points = new[] {
            new Vector3(-1f, 0f),
            new Vector3(-2f, 0f),
            new Vector3(-3f, 0f),
            new Vector3(-4f, 0f),
        };

        modes = new[]
        {
            BezierControlPointMode.Mirrored,
            BezierControlPointMode.Mirrored
        };
    }

    /// <summary>
    /// Seven points give (7 - 1) / 3 = 2 curves.
    /// </summary>
    public int CurveCount => (points.Length - 1) / 3;

    public int ControlPointCount => points.Length;

    public Vector3 GetControlPoint (int index) => points[index];

    public void SetControlPoint (int index, Vector3 point)
    {
        // Moving an anchor moves its neighbouring handles by the same delta, so the curve's shape
        // around it is kept.
        if (index % 3 == 0)
        {
            Vector3 delta = point - points[index];
            if (index > 0)
            {
                points[index - 1] += delta;
            }
            if (index + 1 < points.Length)
            {
                points[index + 1] += delta;
            }
        }
        points[index] = point;
        ApplyPointModeEnforcement(index);
    }

    /// <summary>
    /// Modes are stored per anchor, so any index is first mapped to its anchor's mode slot.
    /// </summary>
    public BezierControlPointMode GetControlPointMode (int index) => modes[GetModeIndex(index)];

    public void SetControlPointMode (int index, BezierControlPointMode mode)
    {
        modes[GetModeIndex(index)] = mode;
        ApplyPointModeEnforcement(index);
    }

    public void AddCurve ()
    {
        // The new curve carries on from the last anchor along the end direction. Its three points
        // are placed one, two and three unit steps out, because the direction is normalized.
        Vector3 point = points[points.Length - 1];
        Vector3 direction = GetDirection(1);

        Array.Resize(ref points, points.Length + 3);

        point += direction;
        points[points.Length - 3] = point;
        point += direction;
        points[points.Length - 2] = point;
        point += direction;
        points[points.Length - 1] = point;

        Array.Resize(ref modes, modes.Length + 1);
        // The new end anchor copies the mode of the previous end anchor.
        modes[modes.Length - 1] = modes[modes.Length - 2];
        // points.Length - 4 is the old end anchor, which is now in the middle. Its handles are
        // enforced now that it has a handle on both sides.
        ApplyPointModeEnforcement(points.Length - 4);
    }

    public void DeleteLastCurve ()
    {
        // Four points form a single curve, so at least one curve always remains.
        if (points.Length <= 4)
        {
            Debug.LogError("Cannot remove curve when there is only 1");
            return;
        }

        Array.Resize(ref points, points.Length - 3);
        Array.Resize(ref modes, modes.Length - 1);
    }

    public Vector3 GetPoint(float t)
    {
        int i;
        if (t >= 1f)
        {
            t = 1f;
            i = points.Length - 4;
        }
        else
        {
            // With 2 curves and t = 0.75, the scaled t is 1.5. So i = 1, the local t is 0.5, and i
            // becomes 3: the curve through points 3 to 6.
            t = Mathf.Clamp01(t) * CurveCount;
            i = (int)t;
            t -= i;
            i *= 3;
        }

        return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
    }

    public Vector3 GetVelocity(float t)
    {
        int i;
        if (t >= 1f) 
        {
            t = 1f;
            i = points.Length - 4;
        }
        else 
        {
            t = Mathf.Clamp01(t) * CurveCount;
            i = (int)t;
            t -= i;
            i *= 3;
        }

        // Subtracting the transform position makes the derivative transform as a direction, with
        // rotation and scale applied but no offset.
        return transform.TransformPoint(Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t)) - transform.position;
    }

    /// <summary>
    /// The anchor and its two handles share one slot. Indices 2, 3 and 4 give (3, 4, 5) / 3 = 1,
    /// and index 1 gives 0.
    /// </summary>
    private int GetModeIndex(int controlPointIndex) => (controlPointIndex + 1) / 3;

    private void ApplyPointModeEnforcement(int index)
    {
        int modeIndex = GetModeIndex(index);
        var mode = modes[modeIndex];

        // Free anchors are not constrained. The first and last anchors have only one handle, so
        // there is nothing to mirror.
        if (mode == BezierControlPointMode.Free || modeIndex == 0 || modeIndex == modes.Length - 1)
        {
            return;
        }

        var middleModeIndex = modeIndex * 3;
        int fixedIndex, enforcedIndex;
        // The handle on the edited side stays fixed and the opposite handle is adjusted. An edit
        // to the anchor itself keeps the previous handle fixed.
        if (index <= middleModeIndex)
        {
            fixedIndex = middleModeIndex - 1;
            enforcedIndex = middleModeIndex + 1;
        }
        else
        {
            fixedIndex = middleModeIndex + 1;
            enforcedIndex = middleModeIndex - 1;
        }

        if (fixedIndex >= ControlPointCount || enforcedIndex >= ControlPointCount)
        {
            return;
        }

        var middle = points[middleModeIndex];
        var enforcedTangent = middle - points[fixedIndex];

        if (mode == BezierControlPointMode.Aligned)
        {
            // Aligned keeps the direction opposite the fixed handle but keeps the enforced
            // handle's own length. Mirrored uses the full reflected vector, so a handle 2 units
            // back puts the other 2 units forward.
            enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
        }

        points[enforcedIndex] = middle + enforcedTangent;
    }

    public Vector3 GetDirection(float t) => GetVelocity(t).normalized;
}
