/*
 * Starts looping menu music when the object starts, by adding an AudioSource to this GameObject at
 * volume 0.6. Nothing plays when no clip is assigned.
 */
using UnityEngine;

public class MainMenuAudio : MonoBehaviour
{
    [SerializeField]
    private AudioClip m_menuMusic;

    private AudioSource m_menuMusicSource;

    // Unity
    private void Start()
    {
        if(m_menuMusic != null && m_menuMusicSource == null)
        {
            m_menuMusicSource = SetupAudioSource(m_menuMusic, 0.6f, true);
            m_menuMusicSource.time = 0;
            m_menuMusicSource.Play();
        }
    }

    /// <summary>
    /// dopplerLevel 0 keeps movement from bending the pitch. minDistance and maxDistance set the 3D
    /// rolloff range.
    /// </summary>
    private AudioSource SetupAudioSource(AudioClip clip, float volume, bool loop)
    {
        AudioSource audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.volume = volume;
        audioSource.loop = loop;
        audioSource.minDistance = 5;
        audioSource.maxDistance = 1000;
        audioSource.dopplerLevel = 0;
        return audioSource;
    }
}
