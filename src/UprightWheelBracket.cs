/*
 * Keeps a wheel bracket sprite upright and picks its animation from the parent wheel joint's motor
 * and the parent part's attachment. Start expects both components on the direct parent.
 */
using UnityEngine;

[RequireComponent(typeof(PowerTools.SpriteAnim))]
public class UprightWheelBracket : MonoBehaviour
{
    public AnimationClip m_activeAnimationLeft;
    public AnimationClip m_activeAnimationRight;
    public AnimationClip m_inactiveAnimation;
    public AnimationClip m_unattached;
    private WheelJoint2D m_parentWheelJoint;
    private Part m_parentPart;
    private PowerTools.SpriteAnim m_anim;

	// Use this for initialization
	void Start ()
    {
        m_parentWheelJoint = transform.parent.GetComponent<WheelJoint2D>();
        m_parentPart = transform.parent.GetComponent<Part>();
        m_anim = GetComponent<PowerTools.SpriteAnim>();
	}
	
	// Update is called once per frame
	void Update ()
    {

        // Cancels any rotation inherited from the parent, every frame.
        transform.rotation = Quaternion.identity;

        // Checks run in priority order: detached, driving right, driving left, then idle. Each
        // check skips a clip that is already playing so the clip is not restarted.
        if ( m_anim.Clip != m_unattached && !m_parentPart.GetAttached() )
        {
            m_anim.Play(m_unattached);
            return;
        }

        if (m_anim.Clip != m_activeAnimationRight)
        {
            if (m_parentWheelJoint.motor.maxMotorTorque != 0 && m_parentWheelJoint.motor.motorSpeed > 0 && m_parentWheelJoint.useMotor && m_parentPart.GetAttached())
            {
                m_anim.Play(m_activeAnimationRight);
                return;
            }
        }

        if (m_anim.Clip != m_activeAnimationLeft)
        {
            if (m_parentWheelJoint.motor.maxMotorTorque != 0 && m_parentWheelJoint.motor.motorSpeed < 0 && m_parentWheelJoint.useMotor && m_parentPart.GetAttached())
            {
                m_anim.Play(m_activeAnimationLeft);
                return;
            }
        }

        // A motor with nonzero speed but with the motor disabled or zero torque matches no case,
        // so the current clip keeps playing.
        if (m_anim.Clip != m_inactiveAnimation)
        {
            if (m_parentWheelJoint.motor.motorSpeed == 0 && m_parentPart.GetAttached())
            {
                m_anim.Play(m_inactiveAnimation);
            }
        }

	}
}
