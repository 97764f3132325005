using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A sound configured in the scene or on the SystemAudio prefab: each play picks one of its clips
/// at random, at its volume and pitch; its type picks the volume setting it follows.
/// </summary>
public class AudioCue : MonoBehaviour {
	public enum eAudioType {
		Sound,
		Music,
	}

	[SerializeField]
	private List<AudioClip> m_clips = new List<AudioClip>();
	[SerializeField]
	private float m_volume = 1.0f;
	[SerializeField]
	private float m_pitch = 1.0f;
	[SerializeField]
	private eAudioType m_type = eAudioType.Sound;
	[SerializeField]
	private bool m_loop = false;

	public AudioHandle Play() {
		return SystemAudio.Play(this);
	}

	public AudioClip GetClip() {
		if(m_clips.Count == 0)
			return null;
		return m_clips[Random.Range(0, m_clips.Count)];
	}

	public float GetVolume() {
		return m_volume;
	}

	public float GetPitch() {
		return m_pitch;
	}

	public eAudioType GetAudioType() {
		return m_type;
	}

	public bool GetLoop() {
		return m_loop;
	}
}
