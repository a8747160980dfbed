using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All presets of the editor, by category, plus the stub: the two-curve straight piece that ends the
/// track while the browser is open, replaced by the preset being previewed.
/// </summary>
public class TrackEditorPresetDatabase : MonoBehaviour
{
    [SerializeField] private List<TrackEditorPresetCategory> m_categories = new List<TrackEditorPresetCategory>();
    [SerializeField] private TrackEditorPreset m_stubPreset = null;

    /// <summary>
    /// Categories in display order.
    /// </summary>
    public IEnumerable<TrackEditorPresetCategory> Categories
    {
        get { return m_categories; }
    }

    /// <summary>
    /// The placeholder piece (2 curves) appended while no preset is previewed.
    /// </summary>
    public TrackEditorPreset StubPreset
    {
        get { return m_stubPreset; }
    }
}
