/*
 * Turns the inherited Bezier curve into a serialized list of sample points and directions that lie
 * close together along the curve, plus their summed length. CalculateDistance must run before any
 * of the distance accessors are read, because it fills both arrays and totalDist. It bisects the
 * parameter range recursively, keyed by t.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BezierDistanceSpline : BezierSpline
{
    /// <summary>
    /// Bisection of a span stops once its two end points are less than this far apart, so
    /// neighbouring samples end up under one unit apart.
    /// </summary>
    private const float minDistBetweenSerializedPoints = 1f;

    [SerializeField]
    private Vector3[] distancePoints;

    [SerializeField]
    private Vector3[] distanceDirections;

    [SerializeField]
    private float totalDist;

    public int DistancePointCount => distancePoints.Length;

    public float TotalDist => totalDist;

    public Vector3 GetDistancePointAtIndex(int index) => distancePoints[index];

    public Vector3 GetDistanceDirectionAtIndex(int index) => distanceDirections[index];

    public void CalculateDistance()
    {
        GeneratePoints();

        // Calculate dist
        totalDist = 0;
        // The total is the sum of straight segments between consecutive samples. With samples at
        // (0,0,0), (0.8,0,0) and (1.4,0,0), it is 0.8 + 0.6 = 1.4.
        for (int i=1; i < distancePoints.Length; ++i)
        {
            totalDist += Vector3.Distance(distancePoints[i - 1], distancePoints[i]);
        }
    }

    private void GeneratePoints()
    {
        // Keys are curve parameters t, and both ends are seeded. The recursion only ever adds
        // midpoints, which are distinct, so Add never meets a duplicate key.
        var pointMap = new Dictionary<float, Vector3>()
        {
            { 0f, GetPoint(0f) },
            { 1f, GetPoint(1f) },
        };
        var directionMap = new Dictionary<float, Vector3>()
        {
            { 0f, GetDirection(0f) },
            { 1f, GetDirection(1f) },
        };
        GeneratePoints(pointMap, directionMap, 0f, 1f);

        // Sorting by t puts the samples in order along the curve, whatever order the recursion
        // added them in. The directions are sorted the same way, so their indices match.
        this.distancePoints = pointMap
            .OrderBy(a => a.Key)
            .Select(a => a.Value)
            .ToArray();

        this.distanceDirections = directionMap
            .OrderBy(a => a.Key)
            .Select(a => a.Value)
            .ToArray();
    }
    private void GeneratePoints(Dictionary<float, Vector3> pointMap, Dictionary<float, Vector3> directionMap, float lhs, float rhs)
    {
        Vector3 p0 = pointMap[lhs];
        Vector3 p1 = pointMap[rhs];
        float dist = Vector3.Distance(p0, p1);

        // The test measures the straight-line distance between the span's end points, not the arc
        // between them.
        if (dist < minDistBetweenSerializedPoints)
        {
            return;
        }

        // For example, the span 0.5 to 1 gives mid = 0.25 + 0.5 = 0.75. It is then split into 0.5
        // to 0.75 and 0.75 to 1.
        float mid = (rhs - lhs) / 2f + lhs;
        pointMap.Add(mid, GetPoint(mid));
        directionMap.Add(mid, GetDirection(mid));

        GeneratePoints(pointMap, directionMap, lhs, mid);
        GeneratePoints(pointMap, directionMap, mid, rhs);
    }

    private void OnDrawGizmosSelected()
    {
        if (distancePoints == null)
        {
            return;
        }

        Gizmos.color = Color.cyan;

        foreach (var point in distancePoints)
        {
            Gizmos.DrawSphere(point, 0.05f);
        }
    }
}
