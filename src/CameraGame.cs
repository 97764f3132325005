/*
 * Drives a 2D gameplay camera that frames the players, the main robot's parts and, when the robot
 * is near it, the Godzilla object. Each frame it smooths that framing, clamps it to the arena and
 * snaps it to the pixel grid. Update calls UpdateCamera, which either runs the eased game-over
 * zoom or rebuilds m_bounds in UpdateGameCamera, then applies screen shake, moves the transform
 * and derives the pixel camera's orthographic size from the bounds. m_bounds carries over between
 * frames, because each rebuild lerps from the previous rectangle. Two LerpedEncapsulatedItem
 * instances fade the robot and Godzilla in and out of the framing over time, and Start seeds the
 * bounds from the pixel camera before one snapped update.
 */
using UnityEngine;
using System.Linq;
using System;

//-----------------------------------------------------------------------------
// Data
//-----------------------------------------------------------------------------
[System.Serializable]
public class CameraShakeData
{
	/// <summary>
	/// Seconds the shake is held at full intensity before fading; 0 means the fade starts at once.
	/// </summary>
	public float m_duration;
	public float m_intensity = 1f;
	/// <summary>
	/// Fade time in seconds once the hold ends, before m_shakeFalloffMult; Shake turns it into a
	/// per-intensity rate.
	/// </summary>
	public float m_falloff = 0.15f;
}

public class CameraGame : MonoBehaviour, ICameraGame
{
	/// <summary>
	/// The first instance to run Awake is kept; later ones leave it unchanged.
	/// </summary>
	private static CameraGame m_instance = null;

	[Tooltip( "Offset applied before camera zooms (when zoomed in you notice this)" )]
	[SerializeField] private float m_offset = 0f;

	[Tooltip("Space allocated at top of screen for gui (as ratio of screen size)")]
	[SerializeField] private float m_guiBuffer = 0.1f;

	/// <summary>
	/// When positive, UpdateCamera pans the bounds right at this many units per second instead of
	/// running UpdateGameCamera.
	/// </summary>
	[SerializeField] private float m_testSpeed = 0f;

	private Vector2 m_targetPosition = Vector2.zero;

	/// <summary>
	/// Framing rectangle in world units, carried between frames; UpdateGameCamera ends by snapping
	/// its width and height to the pixel grid.
	/// </summary>
	private RectCentered m_bounds = new RectCentered();
	/// <summary>
	/// Copy of m_bounds taken just before size snapping, used for m_positionNoSnap.
	/// </summary>
	private RectCentered m_boundsNoSnap = new RectCentered();

	private Camera m_camera = null;
	private float m_shakeIntensity = 0f;
	private float m_shakeDurationTimer = 0f;
	/// <summary>
	/// Stored as seconds per unit of intensity, so the fade time does not depend on intensity; see
	/// Shake.
	/// </summary>
	private float m_shakeFalloff = 1f;
	private Vector2 m_screenShakeOffset = Vector2.zero;

	/// <summary>
	/// Team this camera follows; -1 follows every team (see GetOnTeam). In versus mode it also
	/// picks the display or split-screen half.
	/// </summary>
	[SerializeField] private int m_team = -1;
	[Header( "Arena specific data" )]

	[SerializeField] public float m_edgeLeft = -65f;
	[SerializeField] public float m_edgeRight = 65f;
	[SerializeField] public float m_edgeBottom = -8f;

	[Header( "Shared Data" )]

	[SerializeField] private float m_lerpSpeed = 1.0f;

	private Vector2 m_externalOffset = Vector2.zero;

	/// <summary>
	/// When set, UpdateCamera only runs the eased game-over zoom and skips normal framing.
	/// </summary>
	private bool m_gameOverCam = false;
	private int m_gameOverTargetTeam = 0;
	private int m_slowZoomTargetTeam = -1;
	private float m_slowZoomOrthoStart = 0f;
	private float m_slowZoomOrthoEnd = 13f;
	/// <summary>
	/// Progress of the game-over zoom, advanced by deltaTime / m_gameOverLerpTime and passed
	/// through Utils.EaseCubic.
	/// </summary>
	private float m_slowZoomRatio = 0f;
	private Vector2 m_slowZoomCenterPos = Vector2.zero;

	private Vector3 m_positionWithoutShake = Vector3.zero;
	private Vector2 m_positionNoSnap = Vector2.zero;

	[SerializeField] private Vector2 m_parallaxScale = Vector2.one;

	/// <summary>
	/// Child camera whose orthographic size and viewport rect are driven here; the camera on this
	/// object is only moved.
	/// </summary>
	private Camera m_pixelCamera = null;
	private Transform m_godzilla = null;
	[SerializeField] private float m_gameOverLerpTime = 8f;
	private float m_gameOverCameraHeight = 0f;

    [SerializeField] private float m_orthographicSizeMin = 5f;
    [SerializeField] private float m_orthographicSizeMax = 22.5f;
    [SerializeField] private float m_radiusPlayer = 1f;
    [SerializeField] private Vector2 m_offsetPlayer = Vector2.zero;

    [SerializeField] private Vector2 m_godzillaOffset = Vector2.zero;
    [SerializeField] private float m_godzillaRadius = 10f;
    [SerializeField] private float m_distToGodzillaToReveal = 30f;

    static readonly Vector2 PART_CENTER_OFFSET = new Vector2(0f, 2f);

	[Header( "Screenshake global multipliers" )]
	[SerializeField] private float m_shakeIntensityMult = 1f;
	[SerializeField] private float m_shakeFalloffMult = 1f;
	[SerializeField] private float m_shakeSpeed = 60f;
	/// <summary>
	/// The pixel grid step is 1 / this value in world units, so 12 snaps positions to multiples of
	/// 1/12, about 0.083.
	/// </summary>
	[SerializeField] private float m_pixelSnapValue = 12f;

	/// <summary>
	/// Invoked from OnPreCull with the camera position, so listeners get the final shaken position
	/// for the frame being drawn.
	/// </summary>
	public Action<Vector2> OnCameraRender = null;

	//-----------------------------------------------------------------------------
	private class LerpedEncapsulatedItem
	{
		public float GetRatio( float lerpTime ) { return m_timer / lerpTime; }

		/// <summary>
		/// Grows bounds toward a point over lerpTime seconds instead of at once. The ratio timer /
		/// lerpTime goes to RectCentered.EncapsulateLerp together with the bounds remembered on
		/// first inclusion. With lerpTime 0.5, the ratio reaches 0.5 after 0.25 s.
		/// </summary>
		public void Encapsulate( ref RectCentered bounds, Vector2 point, float radius, RectCentered cachedBounds, float lerpTime, bool snap = false )
		{
			if( !m_included )
			{
				// On entry only, this remembers the caller's previous-frame bounds as the lerp
				// start and lifts a negative timer left by Unencapsulate back to 0.
				m_originalBounds = cachedBounds;
				m_included = true;
				m_timer = Mathf.Max( m_timer, 0f );
			}

			// once a frame, however many parts are encapsulated
			if( m_frame != Time.frameCount ) { m_timer += Time.deltaTime; m_frame = Time.frameCount; }
			// Snap skips the fade, so the item is fully included at once.
			if( snap ) { m_timer = lerpTime; }
			float ratio = m_timer / lerpTime;
			bounds.EncapsulateLerp( point, radius, m_originalBounds, ratio );

			m_position = point;
			m_radius = radius;
		}

		/// <summary>
		/// Counts the timer back down and lerps with the last point and radius given to
		/// Encapsulate. It has no per-frame guard, and the callers here invoke it once per frame.
		/// </summary>
		public void Unencapsulate( ref RectCentered bounds, float lerpTime, bool snap = false )
		{
			if( m_included )
			{
				m_included = false;
				// Capping at lerpTime makes the fade-out start from full inclusion, however long
				// the item was in.
				m_timer = Mathf.Min( m_timer, lerpTime );
			}
			m_timer -= Time.deltaTime;
			if( snap ) { m_timer = 0f; }

			float ratio = m_timer / lerpTime;
			// The current bounds serve as both target and original here; the timer may drop below
			// zero and is reset by the next Encapsulate.
			bounds.EncapsulateLerp( m_position, m_radius, bounds, ratio );
		}

		private bool m_included = false;
		float m_timer = 0f;
		int m_frame = -1;
		RectCentered m_originalBounds = new RectCentered();

		private Vector2 m_position = Vector2.zero;
		float m_radius = 0f;
	};

	/// <summary>
	/// Fades Godzilla into the framing over 1 s and out again.
	/// </summary>
	private LerpedEncapsulatedItem m_godzillaEncapsulator = new LerpedEncapsulatedItem();
	/// <summary>
	/// Shared by every part of the main robot; it keeps the last part encapsulated for its 0.5 s
	/// fade-out.
	/// </summary>
	private LerpedEncapsulatedItem m_robotEncapsulator = new LerpedEncapsulatedItem();


	//-----------------------------------------------------------------------------
	// Initialization
	//-----------------------------------------------------------------------------
	public static CameraGame Get => m_instance;
	/// <summary>
	/// Unity's overloaded null check turns a destroyed instance into a real null before it is
	/// exposed through the interface.
	/// </summary>
	public static ICameraGame Interface => m_instance != null ? m_instance : null;
	
	//-----------------------------------------------------------------------------
	public int GetTeam() { return m_team; }
	public Camera GetCamera() { return m_camera; }
	/// <summary>
	/// Outside the game-over zoom, runs one update with no smoothing, no encapsulation fade and no
	/// shake.
	/// </summary>
	public void Snap() { UpdateCamera( true ); }

	//-----------------------------------------------------------------------------
	public Vector2 WorldToScreenPoint( Vector2 point )
	{
		// Maps a world point to viewport coordinates, 0..1 across the pixel camera's view around
		// this transform. With ortho size 10 and aspect 2 the half-width is 20, so a point 20
		// units right becomes 20 * 0.025 + 0.5 = 1.
		point -= (Vector2)transform.position;
		point.Scale( new Vector2( 1f / (m_pixelCamera.aspect * m_pixelCamera.orthographicSize) * 0.5f, 1f / m_pixelCamera.orthographicSize * 0.5f ) );
		point += new Vector2( 0.5f, 0.5f );

		return point;
	}

	//-----------------------------------------------------------------------------
	public void SetSlowZoomCam( int winner, float orthoEnd = 13f )
    {
        // Enters the game-over zoom, easing from the current pixel-camera size and camera position
        // toward orthoEnd.
        m_gameOverCam = true;
        m_slowZoomTargetTeam = winner;
        m_slowZoomRatio = 0f;
 
        m_slowZoomOrthoStart = m_pixelCamera.orthographicSize;
        m_slowZoomOrthoEnd = orthoEnd;
        m_slowZoomCenterPos = m_camera.transform.position;
    }

	//-----------------------------------------------------------------------------
	public void Shake( CameraShakeData shakeData )
    {
        Shake( shakeData.m_intensity, shakeData.m_duration, shakeData.m_falloff );
    }

	//-----------------------------------------------------------------------------
	public void Shake( float intensity, float duration = 0f, float falloff = 0.15f )
	{
		// A new shake only replaces the current one if its scaled intensity is higher; weaker
		// shakes are dropped.
		intensity *= m_shakeIntensityMult;
		if( intensity > m_shakeIntensity )
		{
			m_shakeDurationTimer = duration;
			m_shakeIntensity = intensity;

			// Dividing by intensity makes every fade last falloff * m_shakeFalloffMult seconds.
			// Intensity 2 with falloff 0.15 gives 0.075, and decaying by deltaTime / 0.075 takes 2
			// down to 0 in 0.15 s.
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
	public Vector2 GetExternalOffset() { return m_externalOffset; }
	public float GetOrthoSize() { return m_pixelCamera.orthographicSize; }
	public float GetOrthoWidth() { return m_pixelCamera.aspect * m_pixelCamera.orthographicSize * 2f; }
	public Vector2 GetPositionWithoutShake() { return m_positionWithoutShake; }

	//-----------------------------------------------------------------------------
	public void Awake()
	{
		if( m_instance == null ) { m_instance = this; }

		m_gameOverCam = false;
		m_camera = GetComponent<Camera>();

		// Picks the first camera on this object or its children that is not the one on this
		// object; it is null if there is none.
		m_pixelCamera = Array.Find<Camera>(GetComponentsInChildren<Camera>(), item => item != m_camera);
	}

	//-----------------------------------------------------------------------------
	public void Start()
	{
		// In versus mode, each team's camera gets its own display or its own half of the screen.
		if( Systems.Game != null && Systems.Game.GetVersesMode() )
		{
			if( Systems.Main.DualScreenActive )
			{
				// Each team's pixel camera renders to the display indexed by its team number.
				m_pixelCamera.targetDisplay = m_team;
				// No additional work needed for dual screen - just set one screen per user!
			}
			else if( Systems.OptionsData.m_splitScreenVertical )
			{
				// Side-by-side halves, team 0 on the left; the narrower view raises the minimum
				// zoom to 10.
				m_pixelCamera.rect = new Rect( m_team == 0 ? 0 : 0.5f, 0f, 0.5f, 1f );
				m_orthographicSizeMin = 10f;
			}
			else
			{
				// Stacked halves, team 0 on top; the shorter view caps the maximum zoom at 11.
				m_pixelCamera.rect = new Rect( 0f, m_team == 0 ? 0.5f : 0f, 1f, 0.5f );
				m_orthographicSizeMax = 11f;
			}
		}

		// Seeds the bounds with the pixel camera's current view, so the first smoothing step
		// starts from it.
		m_bounds.Size = new Vector2( m_pixelCamera.aspect * m_pixelCamera.orthographicSize * 2f, m_pixelCamera.orthographicSize * 2f );
		m_bounds.Center = new Vector2( transform.position.x, transform.position.y );
		m_targetPosition = new Vector2( transform.position.x, transform.position.y ) - new Vector2( 0f, m_offset );
		transform.position = SnapToPixel(transform.position).WithZ(transform.position.z);

		// Looked up once by name; without it, Godzilla framing is skipped and EndGameOver cannot
		// read its height.
		var go = GameObject.Find( "Godzilla" );
		if( go != null )
		{
			m_godzilla = go.transform;
		}

		UpdateCamera( true );
	}


	//-----------------------------------------------------------------------------
	public void StartGameOver( Part root )
	{
		// Frames the given root part's team and zooms toward ortho size 5 over m_gameOverLerpTime
		// seconds.
		m_gameOverTargetTeam = root.GetTeam();

		m_gameOverCam = true;
        m_slowZoomRatio = 0f;
        m_slowZoomCenterPos = m_camera.transform.position;
        m_slowZoomOrthoStart = m_pixelCamera.orthographicSize;
        m_slowZoomOrthoEnd = 5f;

        // On a shared screen, team 0's camera expands to fill it and the other team's camera
        // object is deactivated.
        if( Systems.Game.GetVersesMode() && !Systems.Main.DualScreenActive)
        {
            if( m_team == 0)
            {
                m_pixelCamera.rect = new Rect( 0, 0, 1, 1 );
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
	}

	//-----------------------------------------------------------------------------
	public void EndGameOver( int winningTeam = 0 )
	{
		// Restarts the eased zoom from the current view toward ortho size 10 on the winning team,
		// at Godzilla's height. It does not set m_gameOverCam itself.
		m_slowZoomRatio = 0f;
        m_slowZoomCenterPos = m_camera.transform.position;
        m_slowZoomOrthoStart = m_pixelCamera.orthographicSize;
        m_slowZoomOrthoEnd = 10f;
        m_gameOverCameraHeight = m_godzilla.position.y;

        m_gameOverTargetTeam = winningTeam;
	}

	//-----------------------------------------------------------------------------
	private void GetAvgPartX( ref RunningAverage avg, Part part )
	{
		// Adds the x of this part, then recursively of all its child parts, to the running
		// average.
		if( part == null ) { return; }

		avg.AddValue( part.transform.position.x );
		foreach( var child in part.GetImmediateChildParts() )
		{
			GetAvgPartX( ref avg, child );
		}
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

	public void SetGameOverCameraHeight( float height ) { m_gameOverCameraHeight = height; }

	//-----------------------------------------------------------------------------
	private void UpdateGameOverCam()
	{
		// With no robot for the team, the camera stays where it is this frame.
		var root = Systems.Game.GetMainRobotRoot( m_gameOverTargetTeam );
		if( root == null ) { return; }

		RunningAverage avg = new RunningAverage();
		GetAvgPartX( ref avg, root );
		float averageX = avg.GetAverage();

		Vector2 targetPos = new Vector2( averageX, m_gameOverCameraHeight );

		// The ratio grows by deltaTime / m_gameOverLerpTime, so with 8 s it reaches 1 after 8
		// seconds.
		m_slowZoomRatio += Time.deltaTime / m_gameOverLerpTime;
		m_pixelCamera.orthographicSize = Mathf.Lerp( m_slowZoomOrthoStart, m_slowZoomOrthoEnd, Utils.EaseCubic( m_slowZoomRatio ) );

		UpdateScreenshake(false);

		// Unlike normal framing, game-over positions are not pixel-snapped; the unshaken position
		// is kept for GetPositionWithoutShake.
		m_positionWithoutShake = (Vector2.Lerp( m_slowZoomCenterPos, targetPos, Utils.EaseCubic( m_slowZoomRatio ) ) + m_externalOffset).WithZ(m_camera.transform.position.z);
		m_camera.transform.position = (Vector2.Lerp( m_slowZoomCenterPos, targetPos, Utils.EaseCubic( m_slowZoomRatio ) ) + m_screenShakeOffset + m_externalOffset).WithZ(m_camera.transform.position.z);
	}

	//-----------------------------------------------------------------------------
	private void UpdateCamera( bool snap )
	{
		// Does nothing until the SystemPlayers singleton is valid, because framing reads the
		// player list.
		if( !Singleton<SystemPlayers>.GetValid() ) { return; }

		if( m_camera == null )
		{
			m_camera = GetComponent<Camera>();
		}

		// The game-over path ignores snap and skips the pixel snapping below.
		if( m_gameOverCam )
		{
			UpdateGameOverCam();
			return;
		}

        if(m_testSpeed > 0f)
        {
            m_bounds.Center += Vector2.right * (m_testSpeed * Time.deltaTime);
		}
        else
        {
            UpdateGameCamera( snap );
        }

		// Shake is computed after the bounds, so it offsets the final position without feeding
		// back into the framing.
		UpdateScreenshake(snap);

		// The unsnapped position includes shake, while m_positionWithoutShake is snapped and
		// excludes it.
		m_positionNoSnap = m_boundsNoSnap.Center + m_externalOffset + m_screenShakeOffset;
		m_positionWithoutShake = Utils.Snap((m_bounds.Center + m_externalOffset).WithZ(m_camera.transform.position.z), 1f / m_pixelSnapValue);
		m_camera.transform.position = m_positionWithoutShake + (Vector3)(m_screenShakeOffset);

		// Ortho size is the larger of width / (2 * aspect) and height / 2, capped at
		// m_orthographicSizeMax; the minimum comes from the starting rectangle in
		// UpdateGameCamera.
		m_pixelCamera.orthographicSize = Mathf.Min(Mathf.Max(m_bounds.Size.x * 0.5f / m_pixelCamera.aspect, m_bounds.Size.y * 0.5f), m_orthographicSizeMax);
	}
	
	//-----------------------------------------------------------------------------
	private bool GetOnTeam( int team ) { return m_team == -1 || m_team == team; }

	//-----------------------------------------------------------------------------
	private void UpdateGameCamera( bool snap )
	{
		// offset for zoomed in view
		float offset = m_offset;

		// offset for gui space
		float guiOffset = m_guiBuffer * (m_pixelCamera.orthographicSize * 2f);

		// The top edge is lowered by the GUI strip before framing and raised back at the end. A
		// buffer of 0.1 with ortho size 10 gives 0.1 * 20 = 2 units.
		m_bounds.MaxY -= guiOffset;

		// Last frame's bounds serve as the start of the smoothing lerp and as the cached bounds
		// for the encapsulators.
		var original = m_bounds;

		// Starts from a minimum-size rectangle at the target, and each framed item is then
		// encapsulated into it.
		m_bounds = new RectCentered(m_targetPosition.x, m_targetPosition.y + offset, m_pixelCamera.aspect * m_orthographicSizeMin * 2f, m_orthographicSizeMin * 2f);

		// In versus mode, the team's spawn point is framed until the game can activate.
		if(Game.VersesMode && !Systems.Game.GetCanActivate())
		{
			m_bounds.Encapsulate(new Vector2(Systems.Game.GetSpawnOffset(m_team), -3f), 3f);
		}

		foreach( var player in Systems.Players.GetPlayers() )
		{
			if( player.GetGameObject() != null && GetOnTeam( player.GetTeam() ) )
			{
				// Each player is framed at its offset and at the mirrored offset, so the framing
				// is symmetric about the player horizontally.
				var offsetP = m_offsetPlayer;
				m_bounds.Encapsulate( (Vector2)player.GetGameObject().transform.position + offsetP, m_radiusPlayer );

				offsetP.x = -offsetP.x;
				m_bounds.Encapsulate( (Vector2)player.GetGameObject().transform.position + offsetP, m_radiusPlayer );

                // Casts 30 units down from 1 unit above the player and frames the ground it hits,
                // keeping the floor beneath a raised player in view.
                RaycastHit2D hit2D = Physics2D.Raycast( player.GetGameObject().transform.position + Vector3.up, Vector2.down, 30f, Constants.GetLayerMask( eLayers.Ground ) );

                if( hit2D.collider != null )
                {
                    m_bounds.Encapsulate( hit2D.point, 0.5f );
                }
            }
		}


		if( Systems.Game != null )
		{
			// The robot is framed part by part when it belongs to this camera's team; otherwise it
			// fades out.
			var root = Systems.Game.GetMainRobotRoot( m_team );

			if( root != null && GetOnTeam( root.GetTeam() ) )
			{
				EncapsulateParts( root, ref m_bounds, original, snap );
			}
			else
			{
				m_robotEncapsulator.Unencapsulate( ref m_bounds, 0.5f, snap );
			}

			if( m_godzilla != null )
			{
                // Godzilla is framed only while the robot is within m_distToGodzillaToReveal
                // horizontally; with no robot it fades out.
                if( root != null && Mathf.Abs(root.transform.position.x - m_godzilla.position.x) < m_distToGodzillaToReveal )
                {
					m_godzillaEncapsulator.Encapsulate( ref m_bounds, (Vector2)m_godzilla.position + m_godzillaOffset, m_godzillaRadius, original, 1f, snap );
				}
				else
				{
					m_godzillaEncapsulator.Unencapsulate( ref m_bounds, 1f, snap );
				}
			}
		}

		// Fixes the aspect and pushes the rectangle inside the arena before the target is read
		// from it.
		ClampBounds();


		// The target keeps the centre without m_offset, which is added back when the next
		// rectangle is built.
		m_targetPosition = m_bounds.Center + new Vector2( 0f, -offset );

		if( !snap )
		{
			// Lerp speed scales with the previous ortho size, so a wide view catches up faster:
			// speed 1, size 10 and deltaTime 0.016 close 0.16 of the gap per frame.
			float scale = Mathf.Max( original.Size.x * 0.5f / m_pixelCamera.aspect, original.Size.y * 0.5f );

			// The min and max corners are lerped separately, so position and size both ease;
			// clamping again keeps the result at the camera's aspect and inside the arena.
			m_bounds.Min = Vector2.Lerp( original.Min, m_bounds.Min, m_lerpSpeed * scale * Time.deltaTime );
			m_bounds.Max = Vector2.Lerp( original.Max, m_bounds.Max, m_lerpSpeed * scale * Time.deltaTime );
			ClampBounds();
		}

		m_bounds.MaxY += guiOffset;
		// Kept before snapping, so m_positionNoSnap can follow sub-pixel motion.
		m_boundsNoSnap = m_bounds;
		// Snapping the size keeps the derived ortho size on the pixel grid.
		m_bounds.Width = Utils.Snap( m_bounds.Width, 1f / m_pixelSnapValue );
		m_bounds.Height = Utils.Snap( m_bounds.Height, 1f / m_pixelSnapValue );
	}

	//-----------------------------------------------------------------------------
	private void EncapsulateParts( Part part, ref RectCentered bounds, RectCentered oldBounds, bool snap )
	{
		if( part == null ) { return; }

		// Each part adds a 5-unit radius around its position plus PART_CENTER_OFFSET to the shared
		// robot encapsulator.
		m_robotEncapsulator.Encapsulate( ref m_bounds, (Vector2)part.transform.position + PART_CENTER_OFFSET, 5f, oldBounds, 0.5f, snap );

		var children = part.GetImmediateChildParts();

		foreach( var child in children )
		{
			EncapsulateParts( child, ref bounds, oldBounds, snap );
		}
	}

	//-----------------------------------------------------------------------------
	private void UpdateScreenshake(bool snap)
	{
		// Reset first, so a snap or a finished shake leaves no offset.
		m_screenShakeOffset = Vector2.zero;

		if( !snap && m_shakeIntensity > 0f )
		{
			// The sine is scaled by 4 and clamped to ±intensity, so it sits at the limits for most
			// of each cycle. y runs at twice the x frequency, which traces a figure-eight before
			// clamping.
			m_screenShakeOffset = new Vector2( Mathf.Clamp( 4f * m_shakeIntensity * Mathf.Sin( m_shakeSpeed * Time.time ), -m_shakeIntensity, m_shakeIntensity),
												Mathf.Clamp( 4f * m_shakeIntensity * Mathf.Sin( 2f * m_shakeSpeed * Time.time ), -m_shakeIntensity, m_shakeIntensity) );

			// While the hold timer runs, intensity stays constant.
			if( m_shakeDurationTimer > 0f )
			{
				m_shakeDurationTimer -= Time.deltaTime;
				if( m_shakeDurationTimer <= 0f )
				{
					if( m_shakeFalloff > 0f )
					{
						// On the frame the hold ends, the time already past zero is decayed at the
						// fade rate.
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
				// Linear fade; intensity can end slightly below zero, which the > 0 check above
				// treats as stopped.
				m_shakeIntensity -= Time.deltaTime / m_shakeFalloff;
			}
			else
			{
				m_shakeIntensity = 0f;
			}
		}
	}

	//-----------------------------------------------------------------------------
	private void ClampBounds()
	{
		// Grows the smaller side to match the camera aspect: 20 x 8 at aspect 16:9 gives ortho
		// max(5.625, 4) = 5.625, so height becomes 11.25 and width stays 20.
		float orthoSize = Mathf.Max( m_bounds.Size.x * 0.5f / m_pixelCamera.aspect, m_bounds.Size.y * 0.5f );
		m_bounds.Height = orthoSize * 2f;
		m_bounds.Width = orthoSize * m_pixelCamera.aspect * 2f;

		// Only the bottom, left and right edges are enforced, and the left edge wins if the view
		// is wider than the arena.
		if( m_bounds.MinY < m_edgeBottom ) { m_bounds.Center = m_bounds.Center.WithY( m_bounds.Center.y + (m_edgeBottom - m_bounds.MinY) ); }
		if( m_bounds.MinX < m_edgeLeft ) { m_bounds.Center = m_bounds.Center.WithX( m_bounds.Center.x + (m_edgeLeft - m_bounds.MinX) ); }
		else if( m_bounds.MaxX > m_edgeRight ) { m_bounds.Center = m_bounds.Center.WithX( m_bounds.Center.x + (m_edgeRight - m_bounds.MaxX) ); }
	}

	Transform ICameraGame.transform => transform;
}
