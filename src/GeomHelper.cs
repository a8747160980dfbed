using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Geometry queries on lines and rays.
    /// </summary>
    public static class GeomHelper
    {
        /// <summary>
        /// Finds the points where the lines carried by two rays pass closest to each other.
        /// Returns false, with both points left at the ray origins, when the rays are parallel.
        /// </summary>
        public static bool ComputeClosestPointsOnTwoRays(out Vector3 closestPoint1, out Vector3 closestPoint2, Ray ray1, Ray ray2)
        {
            closestPoint1 = ray1.origin;
            closestPoint2 = ray2.origin;

            Vector3 d1 = ray1.direction;
            Vector3 d2 = ray2.direction;
            float a = Vector3.Dot(d1, d1);
            float b = Vector3.Dot(d1, d2);
            float e = Vector3.Dot(d2, d2);
            float denominator = a * e - b * b;
            if (Mathf.Abs(denominator) < 1e-6f)
            {
                return false;
            }

            Vector3 r = ray1.origin - ray2.origin;
            float c = Vector3.Dot(d1, r);
            float f = Vector3.Dot(d2, r);
            float s = (b * f - c * e) / denominator;
            float t = (a * f - b * c) / denominator;
            closestPoint1 = ray1.origin + d1 * s;
            closestPoint2 = ray2.origin + d2 * t;
            return true;
        }
    }
}
