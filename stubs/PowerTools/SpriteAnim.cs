// Small working replacement of the PowerTools sprite animator: only the members the game's scripts call.
using UnityEngine;

namespace PowerTools {
	// Plays one clip at a time for the clip's length (no frames are drawn headless); a paused clip keeps its time.
	public class SpriteAnim : MonoBehaviour {
		private AnimationClip m_clip;
		private float m_time;
		private bool m_playing;
		private bool m_paused;

		// The clip last played (kept after it ends).
		public AnimationClip Clip {
			get { return m_clip; }
		}

		public void Play(AnimationClip clip) {
			m_clip = clip;
			m_time = 0.0f;
			m_paused = false;
			m_playing = clip != null && clip.length > 0.0f;
		}

		public void Pause() {
			m_paused = true;
		}

		public bool IsPlaying(AnimationClip clip) {
			return m_playing && clip == m_clip;
		}

		private void Update() {
			if (!m_playing || m_paused)
				return;
			m_time += Time.deltaTime;
			if (m_time >= m_clip.length)
				m_playing = false;
		}
	}
}
