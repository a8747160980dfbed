using UnityEngine;

/// <summary>
/// Cubic Bezier segments share their end anchors, so each curve uses four control points and
/// consecutive curves start three points apart.
/// </summary>
public class CubicBezier : Bezier {
    /// <summary>
    /// Initializes a new instance of the <see cref="CubicBezier"/> class.
    /// </summary>
    private CubicBezier()
        : base() {
        ControlPointsPerCurveCount = 4;
    }

    /// <summary>
    /// Returns a point at a given ratio from a given anchor in a cubic Bezier curve.
    /// </summary>
    /// <param name="startIndex">The index of the anchor to start from.</param>
    /// <returns>The point at the given ratio</returns>
    public override Vector3 GetPoint(int startIndex, float t) {
        // Ratios outside 0 to 1 are clamped, so t = 1.5 returns the end anchor instead of
        // extrapolating past it.
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return
            oneMinusT * oneMinusT * oneMinusT * GetControlPoint(startIndex) +
            3f * oneMinusT * oneMinusT * t * GetControlPoint(startIndex + 1) +
            3f * oneMinusT * t * t * GetControlPoint(startIndex + 2) +
            t * t * t * GetControlPoint(startIndex + 3);
    }

    /// <summary>
    /// Returns a first derivative point at a given ratio from a given anchor in a cubic Bezier curve.
    /// </summary>
    /// <param name="startIndex">The index of the anchor to start from.</param>
    /// <returns>The first derivative point at the given ratio</returns>
    public override Vector3 GetFirstDerivative(int startIndex, float t) {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        // Derivative of the Bernstein form; at t = 0 it is three times the vector from the first
        // to the second control point, so it gives the tangent direction and the speed.
        return
            3f * oneMinusT * oneMinusT * (GetControlPoint(startIndex + 1) - GetControlPoint(startIndex)) +
            6f * oneMinusT * t * (GetControlPoint(startIndex + 2) - GetControlPoint(startIndex + 1)) +
            3f * t * t * (GetControlPoint(startIndex + 3) - GetControlPoint(startIndex + 2));
    }
}
