/*
 * Drives one player's racing overlay: countdown, ranking, speed, lap counter and times, energy
 * gauge and the temporary notices for wrong way, boost unlock and time gaps. Callers toggle whole
 * panels through the Show properties and push values through the Update methods. Init resets every
 * field for a race of a given lap count. Two notices hide themselves after their configured
 * durations, and every time string goes through one formatting helper so the fields stay
 * consistent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

[RequireComponent( typeof( GameObjectOverlayManager ) )]
public class ShipHUD : MonoBehaviour
{
    public GameObjectOverlayManager GameObjectOverlayManager { get { return GetComponent<GameObjectOverlayManager>(); } }
    public bool Show { set { gameObject.SetActive( value ); } }
    public bool ShowFinished { set { m_finishedPanel.SetActive( value ); } }
    public bool ShowCountdown { set { m_countdownText.gameObject.SetActive( value ); } }
    public bool ShowCrashed { set { m_crashedPanel.SetActive( value ); } }
    /// <summary>
    /// Sizes the gameplay grid to the caller-supplied cell dimensions minus the margin and pads
    /// every side by the margin, e.g. width 960 with margin 30 gives 930-wide cells and 30 of
    /// padding.
    /// </summary>
    public bool ShowRaceInfo { set { GameObjectOverlayManager.Show = value; m_gameplayPanel.SetActive( value ); if (value) { GridLayoutGroup g = m_gameplayPanel.GetComponent<GridLayoutGroup>(); Vector2 s = g.cellSize; s.x = GridCellWidth - m_borderMargin; s.y = GridCellHeight - m_borderMargin; g.cellSize = s; g.padding.left = g.padding.right = g.padding.top = g.padding.bottom = (int)m_borderMargin; } } }
    /// <summary>
    /// Set these before ShowRaceInfo is turned on, since the layout is read only at that moment.
    /// </summary>
    public float GridCellWidth { get; set; }
    public float GridCellHeight { get; set; }

    [Header( "Gameplay" )]
    [SerializeField] private GameObject m_gameplayPanel;
    [SerializeField] private Text m_countdownText;
    [SerializeField] private GameObject m_rankingPanel;
    [SerializeField] private Text m_rankingNumberText;
    [SerializeField] private Text m_rankingTotalText;
    [SerializeField] private Text m_speedText;
    [SerializeField] private Text m_speedUnitText;
    [SerializeField] private Text m_lapNumberText;
    [SerializeField] private Text m_raceTimeText;
    [SerializeField] private Text m_lapTimeText;
    [SerializeField] private Text m_bestLapTimeTitleText;
    [SerializeField] private Text m_bestLapTimeText;
    [SerializeField] private Text m_prevTimeText1;
    [SerializeField] private Text m_prevTimeText2;
    [SerializeField] private Text m_prevTimeText3;
    [SerializeField] private Text m_wrongWayText;
    [SerializeField] private Text m_boostUnlockedText;
    [SerializeField] private Text m_relativeTimeText;
    [SerializeField] private EnergyGauge m_energyGauge;

    [Header( "Finished" )]
    [SerializeField] private GameObject m_finishedPanel;
    [SerializeField] private Text m_finishedRankingText;

    [Header( "Ship Crashed" )]
    [SerializeField] private GameObject m_crashedPanel;

    [Header( "Display Options" )]
    [SerializeField] private TextUnits m_textUnits;
    /// <summary>
    /// When false, the three previous-lap lines are always cleared.
    /// </summary>
    [SerializeField] private bool m_displayPreviousLaps = false;
    [SerializeField, Range( 0f, 10f )] private float m_relativeTimeDisplayDuration = 1f;
    [SerializeField, Range( 0f, 10f )] private float m_boostUnlockedDisplayDuration = 1f;
    [SerializeField] private Color m_relativeTimePositiveColor = Color.green;
    [SerializeField] private Color m_relativeTimeNegativeColor = Color.red;
    [SerializeField, Range( 0f, 128f )] private float m_borderMargin = 30f;

    /// <summary>
    /// Starting from an empty lap list shows lap 1, and a ranking total of 0 hides the ranking
    /// panel.
    /// </summary>
    public void Init( int lapNumber )
    {
        m_speedUnitText.text = m_textUnits.Speed;
        UpdateCountdown( string.Empty );
        UpdateSpeed( 0 );
        UpdateRaceTime( 0f );
        UpdateLapTime( 0f );
        UpdateRaceTime( 0f );
        UpdateLaps( new List<float>(), lapNumber );
        UpdateRanking( 0, 0 );
        m_relativeTimeText.gameObject.SetActive( false );
        m_boostUnlockedText.gameObject.SetActive( false );
        m_wrongWayText.gameObject.SetActive( false );
    }

    public void UpdateEnergy( float percentage )
    {
        // Skips the gauge while it is hidden in the hierarchy.
        if (m_energyGauge.gameObject.activeInHierarchy)
            m_energyGauge.UpdateEnergy( percentage );
    }

    public void UnlockBoost( bool unlock = true )
    {
        m_energyGauge.IsBoostUnlocked = unlock;
        if (unlock)
        {
            m_boostUnlockedText.gameObject.SetActive( true );
            // Invoke finds the method by name, so renaming HideBoostUnlockedText breaks the timed
            // hide.
            Invoke( "HideBoostUnlockedText", m_boostUnlockedDisplayDuration );
        }
    }

    public void HideBoostUnlockedText()
    {
        m_boostUnlockedText.gameObject.SetActive( false );
    }

    public void UpdateRanking( int ranking, int total )
    {
        // With one racer or fewer there is nothing to rank against, so the panel is hidden.
        if (total > 1)
        {
            m_rankingPanel.SetActive( true );
            m_rankingNumberText.text = ranking.ToString();
            m_rankingTotalText.text = "/" + total.ToString();
        }
        else
            m_rankingPanel.SetActive( false );
    }
    public void UpdateSpeed( int speed )
    {
        m_speedText.text = speed.ToString();
    }

    public void UpdateRaceTime( float seconds )
    {
        m_raceTimeText.text = FormatTime( seconds );
    }

    public void UpdateLapTime( float seconds )
    {
        m_lapTimeText.text = FormatTime( seconds );
    }

    public void UpdateBestLapTime( float seconds )
    {
        m_bestLapTimeText.text = FormatTime( seconds );
    }

    /// <summary>
    /// laps holds completed lap times, so the current lap is one more than their count.
    /// </summary>
    public void UpdateLaps( List<float> laps, int totalLapNumber )
    {
        int lapNumber = laps.Count + 1;
        if (totalLapNumber > 0)
            m_lapNumberText.text = lapNumber.ToString() + "/" + totalLapNumber.ToString();
        else
            m_lapNumberText.text = lapNumber.ToString();

        // Best lap is shown only once a lap is complete.
        bool displayHistory = lapNumber > 1;
        m_bestLapTimeTitleText.enabled = displayHistory;
        m_bestLapTimeText.enabled = displayHistory;

        // Shows the last three completed laps, each labelled with its own lap number. With four
        // completed laps, the lines read 2, 3 and 4 and use laps[1] to laps[3].
        if (!m_displayPreviousLaps || lapNumber == 1)
            m_prevTimeText1.text = m_prevTimeText2.text = m_prevTimeText3.text = "";
        else if (lapNumber == 2)
            m_prevTimeText1.text = laps.Count.ToString() + "  " + FormatTime( laps[laps.Count - 1] );
        else if (lapNumber == 3)
        {
            m_prevTimeText1.text = (laps.Count - 1).ToString() + "  " + FormatTime( laps[laps.Count - 2] );
            m_prevTimeText2.text = laps.Count.ToString() + "  " + FormatTime( laps[laps.Count - 1] );
        }
        else
        {
            m_prevTimeText1.text = (laps.Count - 2).ToString() + "  " + FormatTime( laps[laps.Count - 3] );
            m_prevTimeText2.text = (laps.Count - 1).ToString() + "  " + FormatTime( laps[laps.Count - 2] );
            m_prevTimeText3.text = laps.Count.ToString() + "  " + FormatTime( laps[laps.Count - 1] );
        }
    }

    public void UpdateCountdown( string text )
    {
        m_countdownText.text = text;
    }

    public void UpdateFinished( int ranking )
    {
        if (ranking > 0)
        {
            string suffix;
            // Teens take TH: 11 gives (11/10)%10 = 1, which selects case 0, while 21 gives 1 and
            // ST, and 112 gives 11%10 = 1 and TH.
            switch ((ranking / 10) % 10 == 1 ? 0 : ranking % 10)
            {
                case 1: suffix = "ST"; break;
                case 2: suffix = "ND"; break;
                case 3: suffix = "RD"; break;
                default: suffix = "TH"; break;
            }
            m_finishedRankingText.text = ranking.ToString() + suffix + " POSITION";
        }
        else
            m_finishedRankingText.text = "FINISHED";
    }

    public void UpdateEnergyAlarm( float ratio )
    {
        m_energyGauge.AlarmRatio = ratio;
    }

    public void DisplayWrongWay( bool display )
    {
        // The notice is switched only when its state changes, and switching either way also hides
        // the relative-time and boost texts so they don't overlap.
        if (m_wrongWayText.IsActive() != display)
        {
            m_wrongWayText.gameObject.SetActive( display );
            if (m_relativeTimeText.IsActive())
                m_relativeTimeText.gameObject.SetActive( false );
            if (m_boostUnlockedText.IsActive())
                m_boostUnlockedText.gameObject.SetActive( false );
        }

        // The crashed panel takes precedence, so the wrong-way text is forced off while it is
        // shown.
        if (display && m_crashedPanel.gameObject.activeInHierarchy)
            m_wrongWayText.gameObject.SetActive( false );
    }

    public void DisplayRelativeTimeText( float seconds )
    {
        StartCoroutine( DoDisplayRelativeTimeText( seconds ) );
    }

    private IEnumerator DoDisplayRelativeTimeText( float seconds )
    {
        m_relativeTimeText.gameObject.SetActive( true );
        // Only a strictly positive gap gets the plus sign and positive colour, so zero shows as
        // minus in the negative colour.
        m_relativeTimeText.color = seconds > 0 ? m_relativeTimePositiveColor : m_relativeTimeNegativeColor;
        m_relativeTimeText.text = (seconds > 0 ? "+" : "-") + FormatTime( Mathf.Abs( seconds ) );

        yield return new WaitForSeconds( m_relativeTimeDisplayDuration );

        m_relativeTimeText.gameObject.SetActive( false );
    }

    private string FormatTime( float seconds )
    {
        // The unit labels come from m_textUnits, and "---" is passed as the helper's last
        // argument.
        return TextHelper.FormatTime( seconds, m_textUnits.Hours, m_textUnits.Minutes, m_textUnits.Seconds, "---" );
    }
}
