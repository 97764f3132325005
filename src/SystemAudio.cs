/*
 * Plays AudioCues. Configured on the SystemAudio prefab: m_cues lists the AudioCue components
 * (usually on child objects), each found by its GameObject name (e.g. "AudioSchwing");
 * m_soundVolume and m_musicVolume (0-1) are the default volumes per AudioCue.eAudioType, saved
 * through SystemSave. Each play makes a child object with an AudioSource playing one of the cue's
 * clips at cue volume x given volume x type volume (x fade for music); it is removed when done.
 */
using UnityEngine;
using System.Collections.Generic;

public class SystemAudio : SingletonAuto<SystemAudio>, ISaveable {
	[SerializeField]
	private List<AudioCue> m_cues = new List<AudioCue>();
	[SerializeField]
	private float m_soundVolume = 1.0f;
	[SerializeField]
	private float m_musicVolume = 1.0f;

	private List<AudioHandle> m_handles = new List<AudioHandle>();
	private AudioHandle m_music;

	#region External
	public static AudioCue GetCue(string name) {
		AudioCue cue = Get.m_cues.Find(item => item != null && item.name == name);
		if(cue == null)
			Debug.LogError("SystemAudio: no cue named " + name);
		return cue;
	}

	public static AudioHandle Play(string name, Transform emitter = null) {
		return Play(GetCue(name), emitter);
	}

	public static AudioHandle Play(AudioCue cue, Transform emitter = null) {
		List<AudioHandle> handles;
		Play(cue, emitter, 0.0f, out handles, 1.0f, 1.0f);
		return handles.Count > 0 ? handles[0] : null;
	}

	public static AudioSource PlayWithVolumePitch(AudioCue cue, Transform emitter, float volume, float pitch) {
		List<AudioHandle> handles;
		Play(cue, emitter, 0.0f, out handles, volume, pitch);
		return handles.Count > 0 ? handles[0].GetSource() : null;
	}

	/// <summary>
	/// Starts the cue after delay seconds; handles gets the one handle made (empty for no cue).
	/// </summary>
	public static void Play(AudioCue cue, Transform emitter, float delay, out List<AudioHandle> handles, float volume, float pitch) {
		handles = new List<AudioHandle>();
		if(cue == null)
			return;

		GameObject go = new GameObject(cue.name);
		go.transform.parent = Get.transform;
		go.transform.position = emitter != null ? emitter.position : Get.transform.position;

		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = cue.GetClip();
		source.pitch = cue.GetPitch() * pitch;
		source.loop = cue.GetLoop();

		AudioHandle handle = new AudioHandle(cue, source, cue.GetVolume() * volume, delay);
		Get.m_handles.Add(handle);
		handles.Add(handle);
	}

	public static void Stop(AudioHandle handle) {
		if(handle != null)
			handle.Stop();
	}

	/// <summary>
	/// Keeps the music if this cue already plays; otherwise fades the old music out and the new
	/// one in over fade seconds (0: at once).
	/// </summary>
	public static void PlayMusic(string name, float fade) {
		AudioCue cue = GetCue(name);
		if(cue == null)
			return;

		SystemAudio audio = Get;
		if(audio.m_music != null && audio.m_music.GetCue() == cue && audio.m_music.isPlaying)
			return;

		StopMusic(fade);
		audio.m_music = Play(cue);
		if(audio.m_music != null)
			audio.m_music.FadeIn(fade);
	}

	public static void StopMusic(float fade) {
		SystemAudio audio = Get;
		if(audio.m_music == null)
			return;

		audio.m_music.FadeOut(fade);
		audio.m_music = null;
	}

	public static float GetVolume(AudioCue.eAudioType type) {
		return type == AudioCue.eAudioType.Music ? Get.m_musicVolume : Get.m_soundVolume;
	}

	public static void SetVolume(AudioCue.eAudioType type, float volume) {
		if(type == AudioCue.eAudioType.Music)
			Get.m_musicVolume = volume;
		else
			Get.m_soundVolume = volume;
	}
	#endregion

	private void Awake() {
		SetSingleton();
		DontDestroyOnLoad(this);
	}

	private void Start() {
		if(Systems.Save != null)
			Systems.Save.RegisterSaveable(this);
	}

	/// <summary>
	/// Applies fades and the type volumes to every playing sound and removes finished ones.
	/// </summary>
	private void Update() {
		for(int i = m_handles.Count - 1; i >= 0; i--) {
			AudioHandle handle = m_handles[i];
			handle.Update(Time.deltaTime);
			if(!handle.isPlaying) {
				handle.Stop();
				m_handles.RemoveAt(i);
			}
		}
	}

	#region Save
	public void Sync(SaveHelper save) {
		save.Sync("vol.s", ref m_soundVolume);
		save.Sync("vol.m", ref m_musicVolume);
	}

	public void PostSync(bool loading) {
	}
	#endregion
}

/// <summary>
/// One play of a cue: its AudioSource, base volume, start delay and fade.
/// </summary>
public class AudioHandle {
	private AudioCue m_cue;
	private AudioSource m_source;
	private float m_volume;
	private float m_delay;
	private bool m_started = false;
	private float m_fade = 1;
	private float m_fadeSpeed = 0;

	public AudioHandle(AudioCue cue, AudioSource source, float volume, float delay) {
		m_cue = cue;
		m_source = source;
		m_volume = volume;
		m_delay = delay;
		Update(0);
	}

	public bool isPlaying {
		get { return m_source != null && (!m_started || m_source.isPlaying); }
	}

	public AudioCue GetCue() {
		return m_cue;
	}

	public AudioSource GetSource() {
		return m_source;
	}

	public void FadeIn(float time) {
		if(time > 0) {
			m_fade = 0;
			m_fadeSpeed = 1 / time;
			Update(0);
		}
	}

	public void FadeOut(float time) {
		if(time > 0)
			m_fadeSpeed = -1 / time;
		else
			Stop();
	}

	/// <summary>
	/// Starts the source once the delay has passed, moves the fade and sets the volume; a fade
	/// out that reaches zero stops the sound.
	/// </summary>
	public void Update(float deltaTime) {
		if(m_source == null)
			return;

		if(!m_started) {
			m_delay -= deltaTime;
			if(m_delay > 0)
				return;
			m_started = true;
			m_source.Play();
		}

		m_fade = Mathf.Clamp01(m_fade + m_fadeSpeed * deltaTime);
		m_source.volume = m_volume * m_fade * SystemAudio.GetVolume(m_cue.GetAudioType());
		if(m_fadeSpeed < 0 && m_fade <= 0)
			Stop();
	}

	public void Stop() {
		if(m_source == null)
			return;
		m_source.Stop();
		Object.Destroy(m_source.gameObject);
		m_source = null;
	}
}
