using UnityEngine;

/// <summary>
/// A sound asset: one of its clips, picked at random, at its volume, looping or not.
/// </summary>
public class AudioCue : ScriptableObject {
    [SerializeField]
    private AudioClip[] m_clips = null;
    [SerializeField]
    private float m_volume = 1.0f;
    [SerializeField]
    private bool m_loop = false;

    public AudioSource Play() {
        return SystemAudio.Play(this);
    }

    /// <summary>
    /// Plays one of the clips on the given source and returns it.
    /// </summary>
    public AudioSource Play(AudioSource source) {
        source.clip = m_clips[Random.Range(0, m_clips.Length)];
        source.volume = m_volume;
        source.loop = m_loop;
        source.Play();
        return source;
    }
}
