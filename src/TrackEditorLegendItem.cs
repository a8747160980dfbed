/*
 * Fills one legend row with a label, a mouse icon, a gamepad icon, an optional separator and
 * optional alternate icons. It then sorts those images into the mouse-specific and
 * gamepad-specific groups held by MenuBase. Setup applies the data and immediately picks which
 * group to show from the player's last active controller. Start rebuilds the same groups from the
 * images' current sprites after base.Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Rewired;

public class TrackEditorLegendItem : MenuBase
{
    #region Serialized
    [SerializeField]
    private Text m_text;
    [SerializeField]
    private Image m_mouseImage;
    [SerializeField]
    private Image m_gamepadImage;
    [SerializeField]
    private Text m_separatorText;
    [SerializeField]
    private Image m_altMouseImage;
    [SerializeField]
    private Image m_altGamepadImage;
    #endregion

    #region Private fields
    /// <summary>
    /// True when either alternate icon is set; in that case both alternate images join their
    /// groups.
    /// </summary>
    private bool m_useAltIcons;
    #endregion

    #region Unity standard methods

    protected override void Start()
    {
        base.Start();

        if (m_gamepadImage != null)
        {
            m_mouseSpecificElements = m_useAltIcons ? new List<UIBehaviour>() { m_mouseImage, m_altMouseImage } : new List<UIBehaviour>() { m_mouseImage };
            m_gamepadSpecificElements = m_useAltIcons ? new List<UIBehaviour>() { m_gamepadImage, m_altGamepadImage } : new List<UIBehaviour>() { m_gamepadImage };

            // This is the same rule as in Setup, but it reads the values back from the components
            // rather than from arguments.
            if (!string.IsNullOrEmpty(m_separatorText.text))
            {
                if (m_altMouseImage.sprite == null && m_altGamepadImage.sprite != null)
                {
                    m_gamepadSpecificElements.Add(m_separatorText);
                }
                else if (m_altMouseImage.sprite != null && m_altGamepadImage.sprite == null)
                {
                    m_mouseSpecificElements.Add(m_separatorText);
                }
            }
        }
    }
    #endregion

    #region Public methods
    public void Setup(Sprite mouseIcon, Sprite gamepadIcon, string separatorText, Sprite altMouseIcon, Sprite altGamepadIcon, string text)
    {
        m_mouseImage.sprite = mouseIcon;
        m_gamepadImage.sprite = gamepadIcon;
        m_separatorText.text = separatorText;
        m_altMouseImage.sprite = altMouseIcon;
        m_altGamepadImage.sprite = altGamepadIcon;
        m_text.text = text;

        m_useAltIcons = altMouseIcon != null || altGamepadIcon != null;

        if (m_gamepadImage != null)
        {
            m_mouseSpecificElements = m_useAltIcons ? new List<UIBehaviour>() { m_mouseImage, m_altMouseImage } : new List<UIBehaviour>() { m_mouseImage };
            m_gamepadSpecificElements = m_useAltIcons ? new List<UIBehaviour>() { m_gamepadImage, m_altGamepadImage } : new List<UIBehaviour>() { m_gamepadImage };

            // The separator goes with whichever side alone has an alternate icon. For example,
            // with altGamepadIcon set and altMouseIcon null, a separator such as "/" joins the
            // gamepad group. When both or neither alternate icons exist, it belongs to neither
            // group.
            if (!string.IsNullOrEmpty(separatorText))
            {
                if (altMouseIcon == null && altGamepadIcon != null)
                {
                    m_gamepadSpecificElements.Add(m_separatorText);
                }
                else if (altMouseIcon != null && altGamepadIcon == null)
                {
                    m_mouseSpecificElements.Add(m_separatorText);
                }
            }
        }

        if (Player != null)
        {
            // Any controller type other than Joystick counts as mouse input; with no Player, the
            // mouse elements are shown.
            ShowInputSpecificElements(Player.controllers.GetLastActiveController().type != ControllerType.Joystick,
                Player.controllers.GetLastActiveController().type == ControllerType.Joystick);
        }
        else
        {
            ShowInputSpecificElements(true, false);
        }

    }
    #endregion
}
