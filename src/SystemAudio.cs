// ----------------------------------------------------------------------------
// Namespaces
// ----------------------------------------------------------------------------
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
// ----------------------------------------------------------------------------


public class SystemAudio : Singleton<SystemAudio> 
{
	// ----------------------------------------------------------------------------
	// Static
	// ----------------------------------------------------------------------------
	private List<AudioSource> m_sources;
	private AudioSource m_musicSource;
	/// <summary>
	/// The latest fade started on each source: an older fade stops where a newer one or a new
	/// Play takes the source over.
	/// </summary>
	private Dictionary<AudioSource, int> m_fades;
	private int m_lastFade = 0;
	// ----------------------------------------------------------------------------


	// ----------------------------------------------------------------------------
	// Public functions
	// ----------------------------------------------------------------------------
	public static AudioSource Play(AudioCue cue)
	{
		return cue.Play(m_instance.GetSource());
	}

	public static AudioSource Play(AudioClip clip, float volume, float pitch, bool loop, int priority, Transform at)
	{
		var source = m_instance.GetSource();
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.loop = loop;
		source.priority = priority;
		if(at != null)
		{
			source.transform.position = at.position;
		}
		source.Play();
		return source;
	}

	/// <summary>
	/// Plays the cue on the one music source, fading in to its volume over fadeTime.
	/// </summary>
	public static void PlayMusic(AudioCue cue, float fadeTime)
	{
		var source = cue.Play(m_instance.m_musicSource);
		float volume = source.volume;
		source.volume = 0.0f;
		m_instance.StartCoroutine(m_instance.Fade(source, volume, fadeTime, false));
	}

	public static void StopMusic(float fadeTime)
	{
		Stop(m_instance.m_musicSource, fadeTime);
	}

	public static void SetVolume(AudioSource source, float volume)
	{
		source.volume = volume;
	}

	/// <summary>
	/// Fades the source out over fadeTime, then stops it; 0 stops it at once, null is ignored.
	/// </summary>
	public static void Stop(AudioSource source, float fadeTime)
	{
		if(source != null)
		{
			m_instance.StartCoroutine(m_instance.Fade(source, 0.0f, fadeTime, true));
		}
	}
	// ----------------------------------------------------------------------------


	// ----------------------------------------------------------------------------
	// Monobehavior functions
	// ----------------------------------------------------------------------------
	private void Awake()
	{
		SetSingleton();
		m_sources = new List<AudioSource>();
		m_fades = new Dictionary<AudioSource, int>();
		m_musicSource = NewSource();
	}
	// ----------------------------------------------------------------------------


	// ----------------------------------------------------------------------------
	// Private functions
	// ----------------------------------------------------------------------------
	/// <summary>
	/// A source that has finished, or a new one; any fade still running on it stops.
	/// </summary>
	private AudioSource GetSource()
	{
		var source = m_sources.Find(each => each.isPlaying == false);
		if(source == null)
		{
			source = NewSource();
			m_sources.Add(source);
		}
		m_fades[source] = 0;
		return source;
	}

	private AudioSource NewSource()
	{
		var holder = new GameObject("AudioSource");
		holder.transform.SetParent(transform, false);
		return holder.AddComponent<AudioSource>();
	}

	private IEnumerator Fade(AudioSource source, float target, float time, bool stop)
	{
		int fade = ++m_lastFade;
		m_fades[source] = fade;
		float start = source.volume;
		for(float timer = 0.0f; timer < time && m_fades[source] == fade; timer += Time.deltaTime)
		{
			source.volume = Mathf.Lerp(start, target, timer / time);
			yield return null;
		}
		if(m_fades[source] == fade)
		{
			source.volume = target;
			if(stop)
			{
				source.Stop();
			}
		}
	}
	// ----------------------------------------------------------------------------
}
