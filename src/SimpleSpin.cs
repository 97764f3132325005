/*
 * Spins the object about its local z axis at m_speed degrees per second, independent of frame
 * rate.
 */
using UnityEngine;


public class SimpleSpin : MonoBehaviour 
{
    [SerializeField] private float m_speed =360;

    private void Update()
    {
        transform.localEulerAngles = new Vector3(0, 0, transform.localEulerAngles.z + m_speed*Time.deltaTime);
    }
}
