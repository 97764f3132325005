/*
 * Shakes this object's position and z rotation, plus its scale or an attached camera's
 * orthographic size, using smooth Perlin noise whose strength fades over time. Shake or the static
 * ShakeCamera raise an intensity ratio. Each LateUpdate removes last frame's offsets, computes new
 * ones from the squared ratio, applies them, then lowers the ratio by the falloff speed. Undoing
 * offsets before reapplying them keeps movement made by other scripts and stops the shake from
 * drifting.
 */
using UnityEngine;

public class ScreenShake2D : MonoBehaviour {
	// NOTE: Shake the camera quick
	public static void ShakeCamera (float intensity)
	{
		// m_instance is the most recently awakened component, and with none in the scene the call
		// does nothing.
		if (m_instance == null) {
			return;
		}
		if (m_multipleInstances) {
			Debug.LogWarning ("More than one screenshake component in scene, don't use static methods");
		}
		m_instance.m_intensityRatio = Mathf.Clamp01 (m_instance.m_intensityRatio + intensity);
	}

	public void SetMaxOffset(float max)
	{
		m_maxOffset = max;
	}
	public void SetMaxAngle(float max)
	{
		m_maxAngle = max;
	}
	public void SetMaxScale(float max)
	{
		m_maxScale = max;
	}

	public void Shake (float intensity)
	{
		m_intensityRatio += intensity;
		// Keeps the ratio within 0..1, so repeated calls top out at full strength.
		m_intensityRatio = Mathf.Clamp01 (m_intensityRatio);
	}

	private void Awake ()
	{
		// NOTE: flag when more than one instance exists
		if (m_instance != null) {
			m_multipleInstances = true;
		}

		// NOTE: set the instance upon creation
		m_instance = this;

		// NOTE: Check if it's for the scaling, check if the camera component exist
		if (m_maxScale > 0) {
			// The camera is looked up only here, so a scale limit raised later by SetMaxScale
			// scales the transform instead.
			m_camera = GetComponent<Camera>();
		}
	}
	private void LateUpdate ()
	{
		// NOTE: zero out the shake from last update
		this.transform.position -= m_offset.WithZ (0);
		if (m_angleOffset != 0) {
			this.transform.eulerAngles = this.transform.eulerAngles.WithZ (this.transform.eulerAngles.z - m_angleOffset);
		}
		if (m_scaleOffset != 0) {
			// NOTE: check if its a orthographics camera
			if (m_camera != null) {
				m_camera.orthographicSize -= m_scaleOffset;
			} else {
				this.transform.localScale -= new Vector3 (m_scaleOffset, m_scaleOffset, m_scaleOffset);
			}
		}

		// NOTE: zero out the values
		m_offset = Vector2.zero;
		m_angleOffset = 0;
		m_scaleOffset = 0;

		// NOTE: shake quadratically so as to avoid sudden shakes at weird times
		float intensity = m_intensityRatio * m_intensityRatio;

		// NOTE: intensity must be > 0
		if (intensity > 0) {
			// NOTE: check if you want offsets
			if (m_maxOffset > 0) {
				// For example, ratio 0.5 gives intensity 0.25, so with m_maxOffset 1 the x offset
				// stays within about ±0.25.
				m_offset.x = (m_maxOffset * intensity) * GetShakePosition (0);
				m_offset.y = (m_maxOffset * intensity) * GetShakePosition (1);
			}
			if (m_maxAngle > 0) {
				m_angleOffset = (m_maxAngle * intensity) * GetShakePosition (2);
			}
			if (m_maxScale > 0) {
				m_scaleOffset = (m_maxScale * intensity) * GetShakePosition (3);
			}
		}

		// NOTE: offset the position if its offseted
		this.transform.position += m_offset.WithZ (0);
		if (m_maxAngle > 0) {
			this.transform.eulerAngles = this.transform.eulerAngles.WithZ (this.transform.eulerAngles.z + m_angleOffset);
		}
		if (m_maxScale > 0) {
			if (m_camera != null) {
				m_camera.orthographicSize += m_scaleOffset;
			} else {
				this.transform.localScale += new Vector3 (m_scaleOffset, m_scaleOffset, m_scaleOffset);
			}
		}
		
		// NOTE: After the offset, then fall off the shake
		m_intensityRatio -= m_falloffSpeed * Time.deltaTime;
		// With m_falloffSpeed 1, a full shake fades to zero in one second.
		m_intensityRatio = Mathf.Clamp01 (m_intensityRatio);
	}

	/// <summary>
	/// Maps noise from roughly 0..1 to -1..1, and each axis uses a different second noise
	/// coordinate so the axes move independently.
	/// </summary>
	private static float GetShakePosition (float offset)
	{
		// NOTE: Shake the camera based on perlin noise
		return 2 * (Mathf.PerlinNoise (Time.time * SHAKE_SPEED, offset) - 0.5f);
	}

	[SerializeField]
	private float m_maxOffset = 1;
	[SerializeField]
	private float m_maxAngle;
	[SerializeField]
	private float m_maxScale;

	[SerializeField]
	private float m_falloffSpeed = 1;

	private Vector2 m_offset = Vector2.zero;
	private float m_angleOffset;
	private float m_scaleOffset;

	private float m_intensityRatio;

	private Camera m_camera;

	private static readonly float SHAKE_SPEED = 20;

	private static ScreenShake2D m_instance = null;
	private static bool m_multipleInstances = false;
}
