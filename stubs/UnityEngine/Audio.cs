// Stand-in of the engine's audio (plain, headless): nothing is heard, sources play for their clip's length.
namespace UnityEngine {
	public class AudioClip : Object {
		public float length { get; private set; }

		// A blank clip of lengthSamples samples at frequency per second.
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		private bool m_playing;
		private float m_startTime;

		public void Play() {
			m_playing = clip != null;
			m_startTime = Time.time;
		}

		public void Stop() { m_playing = false; }

		// True from Play until the clip has run through once at this pitch; always while looping.
		public bool isPlaying => m_playing && (loop || Time.time - m_startTime < clip.length / System.Math.Abs(pitch));
	}
}
