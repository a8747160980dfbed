using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Energy gauge with a feedback bar showing energy changes
/// </summary>
public class EnergyGauge : MonoBehaviour
{
    [SerializeField] [Header( "References" )]
    private Image m_gaugeImage;
    [SerializeField]
    private Image m_gaugeFeedbackImage;

    /// <summary>
    /// Counts the losses still being highlighted; zero means no highlight is waiting to fade.
    /// </summary>
    private int m_energyGaugeFeedbackFlag;

    private bool m_isBoostUnlocked;
    private float m_alarmRatio;

    [Range( 0, 10 )]
    [SerializeField][Header( "Parameters" )]
    private float m_gaugeFeedbackDisplayDuration = 1.0f;
    [SerializeField] [Range( 0, 10 )]
    private float m_gaugeFeedbackFadeOutDuration = 0.2f;

    [SerializeField]
    private Color m_gaugeLockedColor = Color.grey;
    [SerializeField]
    private Color m_gaugeUnlockedColor = Color.green;
    [SerializeField]
    private Color m_gaugeFeedbackColor = Color.yellow;
    [SerializeField]
    private Color m_gaugeAlarmColor = Color.red;

    private float m_percentage = 1;
    /// <summary>
    /// Setting either value recolours the main gauge straight away.
    /// </summary>
    public bool IsBoostUnlocked { set { m_isBoostUnlocked = value; UpdateMainGaugeColor(); } }
    public float AlarmRatio { get { return m_alarmRatio; } set { m_alarmRatio = value; UpdateMainGaugeColor(); } }

    /// <summary>
    /// Unity initialization function
    /// </summary>
    void Awake()
    {
        m_energyGaugeFeedbackFlag = 0;
        // Starting at zero means the first UpdateEnergy with any value above zero is treated as a
        // change.
        m_percentage = 0.0f;
    }

	/// <summary>
	/// Updates the energy.
	/// </summary>
	/// <param name="percentage">Percentage.</param>
    public void UpdateEnergy ( float percentage )
    {
		// clamp
		percentage = Mathf.Clamp01( percentage );

        // if there is new value to take into account
        if ( m_percentage != percentage )
        {
            m_percentage = percentage; 
            // The difference is taken against the current bar scale, before it is overwritten, so
            // a drop from 0.8 to 0.5 gives -0.3.
            float diff = percentage - m_gaugeImage.rectTransform.localScale.x;

            // we set new gauge size
            m_gaugeImage.rectTransform.localScale = new Vector3( m_percentage, 1f, 1f );

            UpdateMainGaugeColor();

            // A new feedback coroutine starts on every change; several can overlap, and the
            // counter keeps an earlier one from fading out a newer highlight.
            StartCoroutine( EnergyGaugeFeedback( diff ) );
        }
    }

    /// <summary>
    /// Displays gauge feedback when the energy value is changed
    /// </summary>
    /// <returns>Unity coroutine</returns>
    private IEnumerator EnergyGaugeFeedback( float diff )
    {
        // stop previous fadeout if any
        StopCoroutine( "EnergyGaugeFeedbackFadeOut" );

        // reset gauge vertical position
        m_gaugeFeedbackImage.rectTransform.anchoredPosition = new Vector3( m_gaugeFeedbackImage.rectTransform.anchoredPosition.x, 0, 0 );

        if ( diff < 0 )
        {
            // init gauge
            m_gaugeFeedbackImage.color = m_gaugeFeedbackColor;
            // A loss widens the feedback bar by the lost amount (diff is negative), so repeated
            // losses inside the display time add up into one highlight.
            m_gaugeFeedbackImage.rectTransform.localScale = new Vector3( m_gaugeFeedbackImage.rectTransform.localScale.x + diff, 1f, 1f );

            // display gauge
            m_energyGaugeFeedbackFlag++;
            // The counter stays raised while this highlight is shown; the fade below only runs
            // once every overlapping loss has finished waiting.
            yield return new WaitForSeconds( m_gaugeFeedbackDisplayDuration );
            m_energyGaugeFeedbackFlag--;
        }
        else
        {
            // A gain clears the highlight at once and fades it out without waiting for other
            // pending losses.
            ResetGaugeFeedbackSizeAndPosition();
        }

        // if no other energy variation is being displayed, fade out gauge 
        if ( m_energyGaugeFeedbackFlag == 0 || diff > 0 )
        {
            // Started by name so that StopCoroutine with the same string can cancel it when the
            // next change comes in.
            StartCoroutine( "EnergyGaugeFeedbackFadeOut" );
        }
    }

    /// <summary>
    /// Fades out the gauge feedback
    /// </summary>
    /// <returns>Unity coroutine</returns>
    private IEnumerator EnergyGaugeFeedbackFadeOut()
    {
        // fade out gauge
        float counter = 0;
        while ( counter < m_gaugeFeedbackFadeOutDuration )
        {
            // The alpha reaches zero or below on the last frame; a duration of zero skips the loop
            // and resets at once.
            counter += Time.deltaTime;
            m_gaugeFeedbackImage.color = new Color( m_gaugeFeedbackImage.color.r, m_gaugeFeedbackImage.color.g, m_gaugeFeedbackImage.color.b, 1 - counter / m_gaugeFeedbackFadeOutDuration );

            yield return null;
        }

        ResetGaugeFeedbackSizeAndPosition();
    }

    /// <summary>
    /// Resets the gauge feedback size and position
    /// </summary>
    private void ResetGaugeFeedbackSizeAndPosition()
    {
        // Places the feedback bar at the left edge of the main bar minus its scaled width, then
        // collapses it to zero width.
        float x = m_gaugeImage.rectTransform.localPosition.x - m_gaugeImage.rectTransform.localScale.x * m_gaugeImage.rectTransform.rect.width;
        m_gaugeFeedbackImage.rectTransform.localPosition = new Vector3( x, 0, 0 );
        m_gaugeFeedbackImage.rectTransform.localScale = new Vector3( 0, 1f, 1f );
    }

    private void UpdateMainGaugeColor()
    {
        // AlarmRatio blends the base colour toward the alarm colour: 0 gives the base colour, 1
        // the alarm colour, 0.5 halfway.
        m_gaugeImage.color = Color.Lerp( m_isBoostUnlocked ? m_gaugeUnlockedColor : m_gaugeLockedColor, m_gaugeAlarmColor, AlarmRatio );
    }
}
