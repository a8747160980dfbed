using System;
using UnityEngine;

/// <summary>
/// A ready-made piece of track offered by the preset browser. Its spline starts at control point 0
/// heading towards control point 1 with normal 0 as up; it is appended in the frame of the track's last
/// point. Curves come in pairs (a point and its helper), like the drawn track.
/// </summary>
[Serializable]
public class TrackEditorPreset
{
    [SerializeField] private string m_displayName = "";
    [SerializeField] private Bezier m_bezier = null;

    /// <summary>
    /// Name shown in the browser list.
    /// </summary>
    public string DisplayName
    {
        get { return m_displayName; }
    }

    /// <summary>
    /// Shape of the piece (a quadratic spline).
    /// </summary>
    public Bezier Bezier
    {
        get { return m_bezier; }
    }
}
