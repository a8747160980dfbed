using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// Shared table of the prompt icons drawn for an action id, one for gamepads and one for the
/// keyboard and mouse.
/// </summary>
[System.Serializable]
public class ActionGlyphMap
{
    /// <summary>
    /// The two icons of one action.
    /// </summary>
    [System.Serializable]
    public class ActionGlyph
    {
        [ActionIdProperty(typeof(RewiredActions))]
        public int actionId;
        public Sprite joystickGlyph;
        public Sprite keyboardGlyph;
    }

    [SerializeField]
    private List<ActionGlyph> m_glyphs = new List<ActionGlyph>();

    /// <summary>
    /// Gamepad icon of the action, or null when the action has no entry.
    /// </summary>
    public Sprite GetJoystickGlyph(int actionId)
    {
        ActionGlyph glyph = Find(actionId);
        return glyph != null ? glyph.joystickGlyph : null;
    }

    /// <summary>
    /// Keyboard icon of the action, or null when the action has no entry.
    /// </summary>
    public Sprite GetKeyboardGlyph(int actionId)
    {
        ActionGlyph glyph = Find(actionId);
        return glyph != null ? glyph.keyboardGlyph : null;
    }

    private ActionGlyph Find(int actionId)
    {
        // The first entry of an id wins.
        return m_glyphs.Find(glyph => glyph.actionId == actionId);
    }
}
