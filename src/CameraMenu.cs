/*
 * Drives a menu camera that shares the gameplay camera's shake logic but does no framing; its
 * position comes only from the offset set by SetExternalOffset plus shake. Update calls
 * UpdateCamera, which decays the shake, snaps the unshaken position to the 1 / m_pixelSnapValue
 * grid and adds the shake offset on top. The child pixel camera found in Awake is only read, for
 * WorldToScreenPoint and the ortho size getters.
 */
using UnityEngine;
using System;

public class CameraMenu : MonoBehaviour, ICameraGame
{
	/// <summary>
	/// Only the first instance is kept; a later one logs an error but still runs.
	/// </summary>
	private static CameraMenu m_instance = null;

	private Camera m_camera = null;
	private float m_shakeIntensity = 0f;
	private float m_shakeDurationTimer = 0f;
	private float m_shakeFalloff = 1f;
	private Vector2 m_screenShakeOffset = Vector2.zero;

	[Header( "Shared Data" )]
	[SerializeField] private float m_lerpSpeed = 1.0f;
	private Vector2 m_externalOffset = Vector2.zero;

	private Vector3 m_positionWithoutShake = Vector3.zero;
	private Vector2 m_positionNoSnap = Vector2.zero;

	[SerializeField] private Vector2 m_parallaxScale = Vector2.one;

	private Camera m_pixelCamera = null;

	[Header( "Screenshake global multipliers" )]
	[SerializeField] private float m_shakeIntensityMult = 1f;
	[SerializeField] private float m_shakeFalloffMult = 1f;
	[SerializeField] private float m_shakeSpeed = 60f;
	/// <summary>
	/// The default of 1 snaps the unshaken position to whole world units.
	/// </summary>
	[SerializeField] private float m_pixelSnapValue = 1f;

	private Vector2 m_targetPosition = Vector2.zero;

	public Action<Vector2> OnCameraRender = null;

	//-----------------------------------------------------------------------------
	// Initialization
	//-----------------------------------------------------------------------------
	public static CameraMenu Get => m_instance;
	/// <summary>
	/// Unity's overloaded null check returns a real null for a destroyed instance.
	/// </summary>
	public static ICameraGame Interface => m_instance != null ? m_instance : null;

	//-----------------------------------------------------------------------------
	public Camera GetCamera() { return m_camera; }
	public void Snap() { UpdateCamera( true ); }

	//-----------------------------------------------------------------------------
	public Vector2 WorldToScreenPoint( Vector2 point )
	{
		// Maps a world point to 0..1 viewport coordinates across the pixel camera's view, centred
		// on this transform.
		point -= (Vector2)transform.position;
		point.Scale( new Vector2( 1f / (m_pixelCamera.aspect * m_pixelCamera.orthographicSize) * 0.5f, 1f / m_pixelCamera.orthographicSize * 0.5f ) );
		point += new Vector2( 0.5f, 0.5f );

		return point;
	}

	//-----------------------------------------------------------------------------
	public void Shake( CameraShakeData shakeData )
    {
        Shake(shakeData.m_intensity, shakeData.m_duration, shakeData.m_falloff);
    }

	//-----------------------------------------------------------------------------
	public void Shake( float intensity, float duration = 0f, float falloff = 0.15f )
	{
		// Shakes weaker than the current one are ignored. The stored falloff is per unit of
		// intensity, so the fade lasts falloff * m_shakeFalloffMult seconds.
		intensity *= m_shakeIntensityMult;
		if( intensity > m_shakeIntensity )
		{
			m_shakeDurationTimer = duration;
			m_shakeIntensity = intensity;

			m_shakeFalloff = (m_shakeIntensity <= 0) ? 0f : falloff * m_shakeFalloffMult / m_shakeIntensity;
		}
	}

	//-----------------------------------------------------------------------------
	public Vector2 GetParallaxScale()
	{
		return m_parallaxScale;
	}

	//-----------------------------------------------------------------------------
	public Vector2 GetPositionNoSnap() { return m_positionNoSnap; }
	public float GetPixelSnapValue() { return (1f / m_pixelSnapValue); }
	public Vector2 SnapToPixel( Vector2 value ) => Utils.Snap( value, 1f / m_pixelSnapValue );
	public void SetExternalOffset( Vector2 offset ) { m_externalOffset = offset; }
	public float GetOrthoSize() { return m_pixelCamera.orthographicSize; }
	public float GetOrthoWidth() { return m_pixelCamera.aspect * m_pixelCamera.orthographicSize * 2f; }
	public Vector2 GetPositionWithoutShake() { return m_positionWithoutShake; }

	//-----------------------------------------------------------------------------
	public void Awake()
	{
		if( m_instance == null ) { m_instance = this; }
		else { Debug.LogError( "Multiple Instances of " + name ); }

		m_camera = GetComponent<Camera>();

		// The first camera on this object or its children other than the one on this object; null
		// if there is none.
		m_pixelCamera = Array.Find<Camera>(GetComponentsInChildren<Camera>(), item => item != m_camera);
	}

	//-----------------------------------------------------------------------------
	public void Start()
	{
		// Snaps the start position to the grid, then places the camera once without shake.
		transform.position = SnapToPixel(transform.position).WithZ(transform.position.z);
		UpdateCamera( true );
	}

	//-----------------------------------------------------------------------------
	private void Update()
	{
		UpdateCamera( false );
	}

	private void OnPreCull()
	{
		if( OnCameraRender != null )
		{
			OnCameraRender.Invoke( transform.position );
		}
	}

	//-----------------------------------------------------------------------------
	private void UpdateCamera( bool snap )
	{
		// Nothing moves until the SystemPlayers singleton is valid.
		if( !Singleton<SystemPlayers>.GetValid() ) { return; }

		if( m_camera == null )
		{
			m_camera = GetComponent<Camera>();
		}

		UpdateScreenshake(snap);

		// The external offset is used directly as the world position, so SetExternalOffset places
		// the camera.
		m_positionNoSnap = m_externalOffset + m_screenShakeOffset;
		// Z comes from the current transform, so only x and y follow the offset.
		m_positionWithoutShake = Utils.Snap(m_externalOffset.WithZ(m_camera.transform.position.z), 1f / m_pixelSnapValue);
		m_camera.transform.position = m_positionWithoutShake + (Vector3)(m_screenShakeOffset);
	}

	//-----------------------------------------------------------------------------
	private void UpdateScreenshake(bool snap)
	{
		m_screenShakeOffset = Vector2.zero;

		if( !snap && m_shakeIntensity > 0f )
		{
			// A clamped 4x sine: x at m_shakeSpeed and y at twice that, both within ±intensity.
			m_screenShakeOffset = new Vector2( Mathf.Clamp( 4f * m_shakeIntensity * Mathf.Sin( m_shakeSpeed * Time.time ), -m_shakeIntensity, m_shakeIntensity),
												Mathf.Clamp( 4f * m_shakeIntensity * Mathf.Sin( 2f * m_shakeSpeed * Time.time ), -m_shakeIntensity, m_shakeIntensity) );

			if( m_shakeDurationTimer > 0f )
			{
				m_shakeDurationTimer -= Time.deltaTime;
				if( m_shakeDurationTimer <= 0f )
				{
					if( m_shakeFalloff > 0f )
					{
						// When the hold ends, the time past zero is decayed at once. After that,
						// intensity falls by deltaTime / falloff each frame until it is no longer
						// positive.
						m_shakeIntensity -= (-m_shakeDurationTimer / m_shakeFalloff);
					}
					else
					{
						m_shakeIntensity = 0f;
					}
				}
			}
			else if( m_shakeFalloff > 0f)
			{
				m_shakeIntensity -= Time.deltaTime / m_shakeFalloff;
			}
			else
			{
				m_shakeIntensity = 0f;
			}
		}
	}

	Transform ICameraGame.transform => transform;
}
