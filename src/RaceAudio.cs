using UnityEngine;

/// <summary>
/// All the audio in the race: intro music, race music, end race music, as well as the fx such as the countdown
/// </summary>
public class RaceAudio : MonoBehaviour
{
    // End race clips
    [SerializeField]
    private AudioClip m_endRaceClip;
    [SerializeField]
    private AudioClip m_endRaceMusic;

    // Intro countdown clips
    [SerializeField]
    private AudioClip m_countdownNumberClip;
    [SerializeField]
    private AudioClip m_countdownGoClip;

    // Game play music
    [SerializeField]
    private AudioClip m_raceMusic;

    // Selection track music
    [SerializeField]
    private AudioClip m_introMusic;

    // regular audio source
    private AudioSource m_introMusicSource;
    private AudioSource m_gameplayMusicSource;
    private AudioSource m_endRaceMusicSource;

    void Start()
    {

    }
    void Update()
    {

    }

    /// <summary>
    /// Triggers sounds entering endrace menu
    /// </summary>
    public void OnRaceFinish()
    {
        // end race sound fx
        if ( m_endRaceClip != null )
        {
            // Each effect adds a new AudioSource component to this object, removed once its clip
            // has played.
            AudioSource endRaceClipSource = SetupFXAudioSource( m_endRaceClip );
            // The end-race effect is played at double pitch.
            endRaceClipSource.pitch = 2.0f;
        }

        // stop race game play ambience
        if ( m_gameplayMusicSource != null && m_gameplayMusicSource.isPlaying )
        {
            m_gameplayMusicSource.Stop();
        }

        // end race music
        PlayEndMusic();
    }

    /// <summary>
    /// Trigger sound of entering selection track
    /// </summary>
    public void OnIntroEnter()
    {
        // selection ambience
        m_introMusicSource = SetupAudioSource( m_introMusic, 0.6f, /* loop */ false );
        m_introMusicSource.time = 0.0f;
        m_introMusicSource.Play();
    }

    /// <summary>
    /// Restart: stop everything and play the selection sound again
    /// </summary>
    public void OnRestartEnter()
    {
        StopAll();

        // selection ambience
        m_introMusicSource = SetupAudioSource( m_introMusic, 0.6f, /* loop */ false );
        m_introMusicSource.time = 0.0f;
        m_introMusicSource.Play();
    }

    /// <summary>
    /// Intro countdown number sound, played on each countdown number
    /// </summary>
    public void OnCountdownNumber()
    {
        if ( m_countdownNumberClip != null )
        {
            SetupFXAudioSource( m_countdownNumberClip );
        }
    }

    /// <summary>
    /// Intro countdown go: plays the go sound and starts the race music
    /// </summary>
    public void OnCountdownGo()
    {
        if ( m_countdownGoClip != null )
        {
            SetupFXAudioSource( m_countdownGoClip );
        }

        // stop intro ambience
        if ( m_introMusicSource != null && m_introMusicSource.isPlaying )
        {
            m_introMusicSource.Stop();
        }

        // race game play ambience
        PlayRaceMusic();

    }

    /// <summary>
    /// Stops all
    /// </summary>
    public void StopAll()
    {
        // Only sources still referenced are stopped; effect sources are not tracked and play to
        // their end.
        if ( m_introMusicSource != null && m_introMusicSource.isPlaying )
        {
            m_introMusicSource.Stop();
        }

        if ( m_gameplayMusicSource != null && m_gameplayMusicSource.isPlaying )
        {
            m_gameplayMusicSource.Stop();
            Destroy( m_gameplayMusicSource );
        }

        if ( m_endRaceMusicSource != null && m_endRaceMusicSource.isPlaying )
        {
            m_endRaceMusicSource.Stop();
        }
    }

    /// <summary>
    /// Pauses all for a pause menu event
    /// </summary>
    public void PauseAll()
    {
        if ( m_introMusicSource != null && m_introMusicSource.isPlaying )
        {
            m_introMusicSource.Pause();
        }

        if ( m_gameplayMusicSource != null && m_gameplayMusicSource.isPlaying )
        {
            m_gameplayMusicSource.Pause();
        }

        if ( m_endRaceMusicSource != null && m_endRaceMusicSource.isPlaying )
        {
            m_endRaceMusicSource.Pause();
        }
    }

    /// <summary>
    /// Resume all after a pause menu was closed
    /// </summary>
    public void ResumeAll()
    {
        // UnPause is called on any source that is not playing, including ones that already
        // finished or were stopped.
        if ( m_introMusicSource != null && !m_introMusicSource.isPlaying )
        {
            m_introMusicSource.UnPause();
        }

        if ( m_gameplayMusicSource != null && !m_gameplayMusicSource.isPlaying )
        {
            m_gameplayMusicSource.UnPause();
        }

        if ( m_endRaceMusicSource != null && !m_endRaceMusicSource.isPlaying )
        {
            m_endRaceMusicSource.UnPause();
        }
    }

    /// <summary>
    /// Plays the end music
    /// </summary>
    private void PlayEndMusic()
    {
        // create a source for the end music
        m_endRaceMusicSource = SetupFXAudioSource( m_endRaceMusic );
    }

    /// <summary>
    /// Play race music
    /// </summary>
    private void PlayRaceMusic()
    {
        // create a source for the race music
        m_gameplayMusicSource = SetupAudioSource( m_raceMusic, 0.75f, /* loop */ true );
        m_gameplayMusicSource.time = 0.0f;
        m_gameplayMusicSource.Play();
    }

    /* helpers */

    /// <summary>
    /// Sets up and plays an fx audio source.
    /// </summary>
    /// <returns>The audio source.</returns>
    /// <param name="clip">Clip.</param>
    private AudioSource SetupFXAudioSource( AudioClip clip )
    {
        AudioSource source = SetupAudioSource( clip, 1.0f, false );
        source.time = 0.0f;
        source.Play();
        return source;
    }

    /// <summary>
    /// Sets the audio source.
    /// </summary>
    /// <returns>The audio source.</returns>
    /// <param name="clip">Clip.</param>
    /// <param name="volume">Volume.</param>
    /// <param name="loop">Whether the clip loops.</param>
    private AudioSource SetupAudioSource( AudioClip clip, float volume, bool loop )
    {
        AudioSource source = this.gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.loop = loop;
        // Fixed distance range with the Doppler effect turned off.
        source.minDistance = 5;
        source.maxDistance = 1000f;
        source.dopplerLevel = 0;
        if ( !loop && clip != null )
        {
            Destroy( source, clip.length );
        }

        return source;
    }

    /// <summary>
    /// Simple u-mapping lerp
    /// </summary>
    /// <param name="from">Start value</param>
    /// <param name="to">End value</param>
    /// <param name="value">Interpolation factor</param>
    /// <returns>Interpolated value</returns>
    private static float ULerp( float from, float to, float value )
    {
        // Unclamped: a value of 1.5 from 0 to 10 gives 15.
        return ( 1 - value ) * from + value * to;
    }
}
