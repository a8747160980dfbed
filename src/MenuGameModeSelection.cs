/*
 * Reports the chosen game mode. OnValidate compares the EventSystem's currently selected object
 * with the three mode buttons and passes the matching mode to OnComplete.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuGameModeSelection : MonoBehaviour
{
    public delegate void GameModeSelectionCompleteAction(MainMenuManager.EGameMode gameMode);

    [SerializeField]
    private Selectable m_timeAttackSelectable;
    [SerializeField]
    private Selectable m_championshipSelectable;
    [SerializeField]
    private Selectable m_quickRaceSelectable;

    public GameModeSelectionCompleteAction OnComplete { private get; set; }

    public void OnValidate()
    {
        // Nothing is reported when no callback is set or when the selection is none of the three
        // buttons. Each check is separate, so one call reports once as long as the buttons are
        // distinct objects.
        if (OnComplete != null)
        {
            if (EventSystem.current.currentSelectedGameObject == m_timeAttackSelectable.gameObject)
            {
                OnComplete(MainMenuManager.EGameMode.TimeAttack);
            }
            if (EventSystem.current.currentSelectedGameObject == m_championshipSelectable.gameObject)
            {
                OnComplete(MainMenuManager.EGameMode.Championship);
            }
            if (EventSystem.current.currentSelectedGameObject == m_quickRaceSelectable.gameObject)
            {
                OnComplete(MainMenuManager.EGameMode.QuickRace);
            }
        }
    }
}
