/*
 * Plays an impact sound whose volume and pitch scale with how sharply velocity changes between
 * physics steps. Each FixedUpdate advances a shared cooldown and one cooldown per entry. It reads
 * velocity from the Rigidbody2D, or from position deltas when there is none, and passes the change
 * per second to PlayStrongestSound. That method only considers entries whose layer mask matches a
 * collision recorded since the last clear. Once ManualFixedUpdate is called, the component stops
 * measuring and uses the caller's value with no layer filtering.
 */
using InControl;
using UnityEngine;

public class VelocitySound : MonoBehaviour
{
    [SerializeField] private SoundData[] m_data;
    [SerializeField] private float m_minRepeatTime;
    [SerializeField] private bool m_debugPrintVelocity;

    /// <summary>
    /// Sets m_manual for good, so FixedUpdate stops its own measurement; the shared cooldown still
    /// gates this call.
    /// </summary>
    public void ManualFixedUpdate(float velocityChange)
    {
        m_manual = true;
        if (m_timeSincePlayed < m_minRepeatTime)
            return;

        PlayStrongestSound(velocityChange);
    }

    /// <summary>
    /// Moves the stored position by the same offset, so a jump of that size is not read as velocity
    /// on the next step.
    /// </summary>
    public void IgnoreOffset(Vector2 offset)
    {
        m_prevPos += offset;
    }

    private void Start()
    {
        m_transform = transform;
        m_body = GetComponent<Rigidbody2D>();
        m_prevPos = m_transform.position;
        m_timesSincePlayed = new float[m_data.Length];
        if (m_body != null)
            m_prevVel = m_body.velocity;
    }

    private void FixedUpdate()
    {
        // A zero step would divide by zero in the velocity math below.
        if (Time.fixedDeltaTime <= 0)
            return;

        m_timeSincePlayed += Time.fixedDeltaTime;
        for (int i = 0; i < m_data.Length; i++)
            m_timesSincePlayed[i] += Time.fixedDeltaTime;

        if (m_manual)
            return;
        Vector2 velocity = Vector2.zero;
        if (m_body != null)
            velocity = m_body.velocity;
        else
            velocity = (m_prevPos - (Vector2)m_transform.position) / Time.fixedDeltaTime;

        // With fixedDeltaTime 0.02, going from (5,0) to (0,0) gives 5 / 0.02 = 250.
        float velocityChange = (m_prevVel - velocity).magnitude / Time.fixedDeltaTime;

        m_prevPos = m_transform.position;
        m_prevVel = velocity;

        if (m_timeSincePlayed < m_minRepeatTime)
            return;

        PlayStrongestSound(velocityChange);

        // Only cleared after a sound attempt; the early return above keeps collisions for later
        // steps.
        m_collisionMask = 0;
    }

    private void PlayStrongestSound(float velocityChange)
    {
        // Find the strongest
        SoundData sound = null;
        int index = -1;
        for (int i = 0; i < m_data.Length; i++)
        {
            // Keeps the qualifying entry with the highest threshold, so array order only matters
            // for ties, where the earlier entry wins.
            if (velocityChange > m_data[i].m_minVelocity)
            {
                // ensure manual or recent collision with the right layers
                if (m_manual || (m_data[i].m_layerMask.value & m_collisionMask) != 0)
                {
                    if (sound == null || m_data[i].m_minVelocity > sound.m_minVelocity)
                    {
                        index = i;
                        sound = m_data[i];
                    }
                }
            }
        }

        // Each entry's own cooldown applies on top of the shared one.
        if (sound != null && m_timesSincePlayed[index] > sound.m_minRepeatTime)
        {
            if (m_debugPrintVelocity)
                Debug.Log("Velocity Change: " + velocityChange);

            // Mathf.Lerp clamps alpha to 0..1, so changes past m_maxVelocity use the max values;
            // with thresholds 10 and 100, a change of 55 gives alpha 0.5.
            float alpha = (velocityChange - sound.m_minVelocity) /
                    (sound.m_maxVelocity - sound.m_minVelocity);
            float volume = Mathf.Lerp(sound.m_minVolume, sound.m_maxVolume, alpha);
            float pitch = Mathf.Lerp(sound.m_minPitch, sound.m_maxPitch, alpha);

            AudioSource audio = SystemAudio.PlayWithVolumePitch(
                    sound.cue, transform, volume, pitch);
            if (sound.m_screenShakeIntensity > 0)
            {
                if (audio != null)
                    CameraGame.Interface.Shake(volume * sound.m_screenShakeIntensity, 0.1f, 0.3f);
            }

            m_timeSincePlayed = 0;
            m_timesSincePlayed[index] = 0;
        }
    }

    private void OnEnable()
    {
        m_collisionMask = 0;
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        // Collects the layer bits of everything hit since the last clear.
        m_collisionMask |= 1 << col.gameObject.layer;
    }

    private float m_timeSincePlayed;
    private float[] m_timesSincePlayed;

    private Transform m_transform;
    private Rigidbody2D m_body;

    private Vector2 m_prevPos = Vector2.zero;
    private Vector2 m_prevVel = Vector2.zero;
    private int m_collisionMask;

    private bool m_manual;

    [System.Serializable]
    private class SoundData
    {
        public AudioCue cue;

        public float m_minVelocity;
        public float m_maxVelocity = 100;

        public float m_minPitch = 1;
        public float m_maxPitch = 1;

        public float m_minVolume = 1;
        public float m_maxVolume = 1;

        public float m_minRepeatTime;

        /// <summary>
        /// -1 sets every bit, so any collided layer qualifies by default.
        /// </summary>
        public LayerMask m_layerMask = -1;

        public float m_screenShakeIntensity;
    }
}
