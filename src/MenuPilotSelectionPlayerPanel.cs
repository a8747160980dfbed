/*
 * Shows one player's slot in one of three exclusive states (press start, ship selection or ready)
 * and forwards ship cycling to its option list; MenuPilotSelection decides which state is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPilotSelectionPlayerPanel : MonoBehaviour
{
    [SerializeField]
    private GameObject m_pressStartPanel;
    [SerializeField]
    private GameObject m_shipSelectionPanel;
    [SerializeField]
    private GameObject m_readyPanel;

    [SerializeField]
    private Text m_titleText;
    [SerializeField]
    private MenuOptionList_ShipDefinition m_shipOption;

    /// <summary>
    /// The ship option list's current value, read when selection completes.
    /// </summary>
    public int ShipDefinitionIndex { get { return m_shipOption.Value; } }

    /// <summary>
    /// Every enable starts the slot back at press start.
    /// </summary>
    void OnEnable()
    {
        DisplayPressStart();
    }

    public void DisplayPressStart()
    {
        m_pressStartPanel.SetActive(true);
        m_shipSelectionPanel.SetActive(false);
        m_readyPanel.SetActive(false);

        m_titleText.gameObject.SetActive(false);
    }

    public void DisplayShipSelection(string playerDescription, string controllerDescription)
    {
        m_pressStartPanel.SetActive(false);
        m_shipSelectionPanel.SetActive(true);
        m_readyPanel.SetActive(false);

        m_titleText.gameObject.SetActive(true);
        m_titleText.text = playerDescription; 
    }

    /// <summary>
    /// The title is left untouched, so it stays visible with the name set in the selection state.
    /// </summary>
    public void DisplayReady()
    {
        m_pressStartPanel.SetActive(false);
        m_shipSelectionPanel.SetActive(false);
        m_readyPanel.SetActive(true);
    }

    public void NextShip()
    {
        m_shipOption.Next();
    }

    public void PreviousShip()
    {
        m_shipOption.Previous();
    }
}
