using UnityEngine;

/// <summary>
/// Collects the race options and passes their selected values to OnComplete.
/// </summary>
public class MenuRaceCustomization : MonoBehaviour 
{
    public delegate void RaceCustomizationCompleteAction(int laps, int CPUNumber, int difficultyIndex, bool randomTrack);

    [SerializeField]
    private MenuOptionList_Text m_lapCountOption;
    [SerializeField]
    private MenuOptionList_Text m_numberOfCPUOption;
    [SerializeField]
    private MenuOptionList_Text m_difficultyOption;
    [SerializeField]
    private MenuOptionList_Text m_randomTrackOption;

    public RaceCustomizationCompleteAction OnComplete { private get; set; }

    public void OnValidate()
    {
        if (null != OnComplete)
        {
            // Any value other than 0 on the random track option means random track is on.
            OnComplete(m_lapCountOption.Value, m_numberOfCPUOption.Value, m_difficultyOption.Value, m_randomTrackOption.Value == 0 ? false : true);
        }
    }
}
