using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Vector angle helpers.
    /// </summary>
    public static class VectorHelper
    {
        /// <summary>
        /// Angle in degrees from one vector to another, positive when the turn is clockwise seen
        /// from the tip of the axis (Unity's left-handed convention).
        /// </summary>
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            float angle = Vector3.Angle(from, to);
            return Vector3.Dot(axis, Vector3.Cross(from, to)) < 0f ? -angle : angle;
        }
    }
}
