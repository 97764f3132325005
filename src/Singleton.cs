/*
 * Generic bases that give each component type T one static instance, because the static field is
 * separate for every closed generic type. SingletonAuto.Get finds an existing T in the scene, or
 * creates a GameObject named after T and adds one. Singleton.Get returns only what a subclass
 * registered through SetSingleton, and it may be null. GetValid checks without finding or creating
 * anything.
 */
using UnityEngine;



public class SingletonAuto<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T m_instance;

    /// <summary>
    /// Keeps the first registered instance; calls from later objects change nothing.
    /// </summary>
    protected void SetSingleton()   
    {
        if( m_instance == null)
        {
            m_instance = gameObject.GetComponent<T>();
        }
    }

    public static T Get
     {
        get
        {
            if(m_instance == null)
            {
                m_instance = (T)FindObjectOfType(typeof(T));
                if(m_instance == null)
                {

                    GameObject go = new GameObject();
                    go.name = typeof(T).ToString();
                    m_instance =(T)go.AddComponent(typeof(T));

                }
            }

            return m_instance;
        }
    }

    public static bool GetValid()
    {
        return (m_instance!=null);
    }


  

}




public class Singleton<T> : MonoBehaviour  where T : MonoBehaviour
{
    protected static T m_instance;

    protected void SetSingleton()   
    {
        if( m_instance == null)
        {
            m_instance = gameObject.GetComponent<T>();
        }
    }
    /// <summary>
    /// Overwrites any earlier instance, unlike the parameterless form.
    /// </summary>
    protected void SetSingleton(T instance)   
    {
        m_instance = instance;
    }


    public static T Get
    {
        get
        {
            return m_instance;
        }
    }
    public static T Instance { get { return m_instance; } }



    public static bool GetValid()
    {
        return (m_instance!=null);
    }
	
}
