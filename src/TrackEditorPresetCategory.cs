using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named group of presets, the first level of the preset browser.
/// </summary>
[Serializable]
public class TrackEditorPresetCategory
{
    [SerializeField] private string m_displayName = "";
    [SerializeField] private List<TrackEditorPreset> m_presets = new List<TrackEditorPreset>();

    /// <summary>
    /// Name shown in the browser list.
    /// </summary>
    public string DisplayName
    {
        get { return m_displayName; }
    }

    /// <summary>
    /// The presets of this category, in display order.
    /// </summary>
    public IEnumerable<TrackEditorPreset> Presets
    {
        get { return m_presets; }
    }
}
