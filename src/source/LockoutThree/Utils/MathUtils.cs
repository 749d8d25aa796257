/*
 * Returns the Euclidean distance between two points, the length of their difference.
 */
using UnityEngine;

namespace LockoutThree.Utils;

public static class MathUtils
{
    public static float FastVector3Dist(Vector3 a, Vector3 b) => (a - b).magnitude;
}
