/*
 * Evaluates a chain of quadratic Bézier curves and finds the time on it closest to a world point.
 * Curve i starts at control point i * (m_controlPointsPerCurveCount - 1), so with three points per
 * curve neighbours share an end point and curve 2 uses points 4, 5 and 6. The per-curve
 * FindClosestTime solves for the nearest time and shifts its index by two toward a neighbour when
 * an end wins; the sampling, cached, global and directional searches all build on it. The cached
 * searches remember each GameObject's last curve and time so the next query starts there, and
 * Reset forgets them.
 */
using UnityEngine;
using Utils;
using System.Collections.Generic;

[System.Serializable]
public class QuadraticBezier : Bezier
{
    /// <summary>
    /// Per-GameObject state of the previous cached search, kept out of serialization; entries
    /// appear on first query and only Reset removes them.
    /// </summary>
    [System.NonSerialized]
    private Dictionary<GameObject, CacheData> m_lastSplineSearchIndex = new Dictionary< GameObject, CacheData >();

    /// <summary>
    /// RefIndex is the control point index the next search starts from and may lie past either end
    /// of the spline; Time is the global time last returned.
    /// </summary>
    private class CacheData
    {
        public int RefIndex { get; set; }
        public float Time { get; set; }
    }

    /// <summary>
    /// Temporary list for cubic equation to avoid repetitive allocations.
    /// </summary>
    private List<float> m_solutions = new List<float>( 3 );

    public QuadraticBezier()
    {
        ControlPointsPerCurveCount = 3;
    }

    public override void Reset()
    {
        m_lastSplineSearchIndex.Clear();
    }

    /// <summary>
    /// Bernstein form (1-t)²P0 + 2t(1-t)P1 + t²P2 in local space with t clamped to [0, 1]; at t =
    /// 0.5 the weights are 0.25, 0.5 and 0.25.
    /// </summary>
    public override Vector3 GetPoint( int startIndex, float t )
    {
        t = Mathf.Clamp01( t );

        float inv_t = 1f - t;
        return inv_t * inv_t * GetControlPoint( startIndex ) + 2f * t * inv_t * GetControlPoint( startIndex + 1 ) + t * t * GetControlPoint( startIndex + 2 );
    }

    public override Vector3 GetFirstDerivative( int startIndex, float t )
    {
        return 2f * ( 1f - t ) * ( GetControlPoint(startIndex + 1) - GetControlPoint(startIndex) ) + 2f * t * ( GetControlPoint(startIndex + 2) - GetControlPoint(startIndex + 1) );
    }

    public override Vector3 GetSecondDerivative( int startIndex, float t )
    {
        return 2 * GetControlPoint(startIndex) - 4 * GetControlPoint(startIndex + 1) + 2 * GetControlPoint(startIndex + 2);
    }

    public override float FindClosestSplineData_Cache( GameObject gameObject, ref Vector3 closestPoint, ref Vector3 closestDirection, ref Vector3 closestNormal, ref float closestCurvature, ref float closestWidth )
    {
        if ( !m_lastSplineSearchIndex.ContainsKey( gameObject ) )
        {
            m_lastSplineSearchIndex[ gameObject ] = new CacheData() { RefIndex = 0, Time = 0 };
        }
        CacheData data = m_lastSplineSearchIndex[ gameObject ];

        if ( data.RefIndex > ControlPointCount - 1 )
        {
            data.RefIndex = 0;
            data.Time = 0;
        }

        if ( Loop )
        {
            // On a loop, leaving either end wraps: past the end goes back to index 0 at time 0,
            // and before the start goes to ControlPointCount - 2 at time 1.
            if ( data.RefIndex > ControlPointCount - 2 )
            {
                data.RefIndex = 0;
                data.Time = 0;
            }
            else if ( data.RefIndex < 0 )
            {
                data.RefIndex = ControlPointCount - 2;
                data.Time = 1;
            }
        }
        else
        {
            // On an open spline a cached index past either end (the search left the first or the
            // last curve) returns the cached time without searching again.
            if ( data.RefIndex < 0 || data.RefIndex == ControlPointCount - 1 )
            {
                return data.Time;
            }
        }

        // A property can't be passed by ref, so the index goes through a local and is stored back
        // with the time.
        int refIndex = data.RefIndex;
        float time = this.FindClosestSplineData( gameObject.transform.position, ref refIndex, ref closestPoint, ref closestDirection, ref closestNormal, ref closestCurvature, ref closestWidth );
        data.RefIndex = refIndex;
        data.Time = time;

        return time;
    }

    /// <summary>
    /// Runs the curve search on every curve whose control polygon comes within maxDistance and
    /// keeps the nearest sampled point; closestIndex is that curve's index after the search, which
    /// can be two off toward a neighbour.
    /// </summary>
    public override float FindClosestSplineData_Global( Vector3 point, ref int closestIndex, ref Vector3 closestPoint, ref Vector3 closestDirection, ref Vector3 closestNormal, ref float closestCurvature, ref float closestWidth, float maxDistance )
    {
        float maxSqrDistance = maxDistance * maxDistance;

        Vector3 wClosestPoint = Vector3.zero;
        Vector3 wClosestDirection = Vector3.zero;
        Vector3 wClosestNormal = Vector3.up;
        float wClosestCurvature = 0;
        float wClosestWidth = 0;
        float wClosestTime = 0;

        float minDistance = float.MaxValue;
        for ( int i = 0; i < CurveCount; ++i )
        {
            int index = i * ( m_controlPointsPerCurveCount - 1 );

            Vector3 p0 = transform.TransformPoint( GetControlPoint(index) );
            Vector3 p1 = transform.TransformPoint( GetControlPoint(index + 1) );
            Vector3 p2 = transform.TransformPoint( GetControlPoint(index + 2) );

            // Feet of the perpendiculars from point onto the lines P0-P1 and P1-P2; a curve is
            // skipped only when both lie beyond maxDistance.
            Vector3 pMean1 = p0 + Vector3.Project( ( point - p0 ), ( p1 - p0 ) );
            Vector3 pMean2 = p1 + Vector3.Project( ( point - p1 ), ( p2 - p1 ) );

            if ( ( pMean1 - point ).sqrMagnitude > maxSqrDistance && ( pMean2 - point ).sqrMagnitude > maxSqrDistance )
            {
                continue;
            }

            float t = this.FindClosestSplineData( point, ref index, ref wClosestPoint, ref wClosestDirection, ref wClosestNormal, ref wClosestCurvature, ref wClosestWidth );
            float length = Vector3.Distance( point, wClosestPoint );
            if ( length < minDistance )
            {
                minDistance = length;
                closestPoint = wClosestPoint;
                closestDirection = wClosestDirection;
                closestNormal = wClosestNormal;
                closestCurvature = wClosestCurvature;
                closestWidth = wClosestWidth;
                closestIndex = index;
                wClosestTime = t;
            }
        }

        // If no curve passes the filter this is 0 and the ref outputs keep their incoming values.
        return wClosestTime;
    }

    public override float FindClosestSplineData( Vector3 point, ref int refIndex, ref Vector3 closestPoint, ref Vector3 closestDirection, ref Vector3 closestNormal, ref float closestCurvature, ref float closestWidth )
    {
        // The time belongs to the curve named on entry, while the search may move refIndex to a
        // neighbour, so sampling uses this copy.
        int grossRefIndex = refIndex;
        // Local time on the curve at refIndex, with no distance limit; refIndex moves to the
        // neighbouring curve when the closest point is at a curve end.
        float time = this.FindClosestTime( point, ref refIndex, -1f );

        closestPoint = transform.TransformPoint( GetPoint( grossRefIndex, time ) );
        // TransformPoint of the derivative minus the origin applies rotation and scale but no
        // translation, giving a world tangent.
        closestDirection = transform.TransformPoint( GetFirstDerivative( grossRefIndex, time ) ) - transform.position;
        closestNormal = transform.TransformDirection( GetNormal( grossRefIndex, time ) );
        closestCurvature = GetCurvature( grossRefIndex, time );
        closestWidth = GetWidth( grossRefIndex, time );
        closestDirection.Normalize();
        return LocalToGlobalT( grossRefIndex, time );
    }

    /// <summary>
    /// Same cache handling as FindClosestSplineData_Cache, but only the time is found and
    /// maxDistance is passed on, so a nearest point beyond it moves the cached index to the next
    /// curve.
    /// </summary>
    public override float FindClosestTime_Cache( GameObject gameObject, int startIndex, float maxDistance = -1 )
    {
        if ( !m_lastSplineSearchIndex.ContainsKey( gameObject ) )
        {
            m_lastSplineSearchIndex[ gameObject ] = new CacheData() { RefIndex = 0, Time = 0 };
        }
        CacheData data = m_lastSplineSearchIndex[ gameObject ];

        if ( data.RefIndex > ControlPointCount - 1 )
        {
            data.RefIndex = 0;
            data.Time = 0;
        }

        if ( Loop )
        {
            if ( data.RefIndex > ControlPointCount - 2 )
            {
                data.RefIndex = 0;
                data.Time = 0;
            }
            else if ( data.RefIndex < 0 )
            {
                data.RefIndex = ControlPointCount - 2;
                data.Time = 1f;
            }
        }
        else
        {
            if ( data.RefIndex < 0 || data.RefIndex == ControlPointCount - 1 )
            {
                return data.Time;
            }
        }

        int refIndex = data.RefIndex;
        float time = this.FindClosestTime( gameObject.transform.position, ref refIndex, maxDistance );
        // Converted with the curve actually searched, read from data.RefIndex before the shifted
        // index replaces it.
        time = LocalToGlobalT( data.RefIndex, time );
        data.RefIndex = refIndex;
        data.Time = time;

        return time;
    }

    /// <summary>
    /// Walks curve by curve from startIndex while each search points further on, and returns a
    /// global time that gives every curve an equal share; direction 1 walks forward and any other
    /// value walks backward. On return startIndex holds the curve number reached.
    /// </summary>
    public override float FindClosestTime( Vector3 point, ref int startIndex, int direction, float maxDistance = -1 )
    {
        // Convert startIndex to be on the actually points (not the middle point as the API is exposed outside).
        startIndex *= ( m_controlPointsPerCurveCount - 1 );

        // This is our anchor.
        int originalStartIndex = startIndex;
        // Next comes the tempStartIndex.
        int tempStartIndex = originalStartIndex;

        bool wantedDirection = direction == 1;
        bool currentDirection = direction == 1;

        // Find closest time for the start curve.
        float min = this.FindClosestTime( point, ref tempStartIndex, maxDistance );

        // Prepare
        while ( tempStartIndex != startIndex && tempStartIndex != originalStartIndex )
        {
            if ( currentDirection )
            {
                startIndex = this.ComputePointIndex( startIndex + m_controlPointsPerCurveCount - 1 );
            }
            else
            {
                startIndex = this.ComputePointIndex( startIndex - ( m_controlPointsPerCurveCount - 1 ) );
            }

            // Just in case the startIndex does not fulfill our needs anymore.
            if ( this.ComputePointIndex( startIndex ) < 0
                || this.ComputePointIndex( startIndex ) >= this.ControlPointCount - 1 )
            {
                break;
            }

            tempStartIndex = startIndex;
            min = this.FindClosestTime( point, ref tempStartIndex, maxDistance );

            // A multiple of the whole point span, such as index 0 after wrapping, ends the walk on
            // that curve.
            if ( startIndex % ( CurveCount * ( m_controlPointsPerCurveCount - 1 ) ) == 0 )
            {
                tempStartIndex = startIndex;
                break;
            }

            // A search that stayed or moved forward counts as forward; if that disagrees with the
            // wanted direction, pinning tempStartIndex to startIndex ends the loop.
            currentDirection = tempStartIndex >= startIndex;
            if ( currentDirection != wantedDirection )
            {
                tempStartIndex = startIndex;
            }
        }

        startIndex = tempStartIndex / (m_controlPointsPerCurveCount - 1) ;
        // Curve number plus local time, divided by the curve count: local 0.5 on curve 2 of 4
        // gives (0.5 + 2) / 4 = 0.625.
        return ( min + this.ComputePointIndex( tempStartIndex ) / ( m_controlPointsPerCurveCount - 1 ) ) / CurveCount;
    }

    /// <summary>
    /// Nearest time on the one curve starting at refIndex, measured in world space. With x0 = P0 -
    /// point, x1 = P1 - P0 and x2 = P2 - 2P1 + P0, the curve minus the point is x0 + 2t·x1 + t²·x2,
    /// and setting the derivative of its squared length to zero gives the cubic whose coefficients
    /// follow.
    /// </summary>
    public override float FindClosestTime( Vector3 point, ref int refIndex, float maxDistance = -1 )
    {
        // Get coefficients.
        Vector3 p0 = transform.TransformPoint( GetControlPoint( refIndex ) );
        Vector3 p1 = transform.TransformPoint( GetControlPoint( refIndex + 1 ) );
        Vector3 p2 = transform.TransformPoint( GetControlPoint( refIndex + 2 ) );

        Vector3 x0 = p0 - point;
        Vector3 x1 = p1 - p0;
        Vector3 x2 = p2 - p1 - x1;

        float x3 = Vector3.Dot( x2, x2 );
        float x4 = 3 * Vector3.Dot( x1, x2 );
        float x5 = 2 * Vector3.Dot( x1, x1 ) + Vector3.Dot( x0, x2 );
        float x6 = Vector3.Dot( x0, x1 );

        // compute candidate solutions
        MathHelper.SolveThirdDegreeEquation( x3, x4, x5, x6, ref m_solutions );

        // add candidates going through Start and End
        float sqrDistFirst = Vector3.SqrMagnitude( point - p0 );
        float sqrDistLast = Vector3.SqrMagnitude( point - p2 );

        float minSqrDist = float.MaxValue;
        float minSqrIt = 0;

        for ( int s = 0, e = m_solutions.Count; s < e; ++s )
        {
            float sol = m_solutions[ s ];

            Vector3 solPoint = transform.TransformPoint( GetPoint( refIndex, sol ) );

            float sqrDist = Vector3.SqrMagnitude( point - solPoint );
            if ( sqrDist < minSqrDist )
            {
                minSqrDist = sqrDist;
                minSqrIt = sol;
            }
        }

        // An interior root wins only if it is strictly nearer than both ends; a root outside [0,
        // 1] is clamped by GetPoint onto an end, ties with it and so loses.
        if ( minSqrDist < float.MaxValue && minSqrDist < sqrDistFirst && minSqrDist < sqrDistLast )
        {
            // A nearest point out of reach is treated like leaving through the end.
            if ( maxDistance > 0 && minSqrDist > maxDistance * maxDistance )
            {
                minSqrIt = 1;
                refIndex = refIndex + 2;
            }
        }
        else
        {
            // The start wins when it is nearer than the end and within reach, giving time 0 and
            // the previous curve; everything else, ties included, gives time 1 and the next curve.
            // Curve 0 therefore yields index -2 and the last curve yields ControlPointCount - 1,
            // the values the cached searches check.
            if ( sqrDistFirst < sqrDistLast && ( maxDistance < 0 || sqrDistFirst < maxDistance * maxDistance ) )
            {
                minSqrIt = 0;
                refIndex = refIndex - 2;
            }
            else
            {
                minSqrIt = 1;
                refIndex = refIndex + 2;
            }
        }

        return minSqrIt;
    }
}
