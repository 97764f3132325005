/*
 * Scales a sprite so it grows to hold other objects. Start records the texture's pixel size times
 * the starting local scale and caches the inverse texture size. Each frame, Update adds the
 * rendered width of the X object and the height of the Y object, then divides by the texture size
 * to get the new local scale. The ContainX and ContainY overloads either swap the tracked object
 * or add extra size to the base.
 */
using UnityEngine;

public class GUIContain : MonoBehaviour
{
    [SerializeField]
    GameObject m_containX;

    [SerializeField]
    GameObject m_containY;

    Transform m_transform;

    Vector2 m_initialScale = Vector2.one;

    Vector2 m_spriteSizeInverted = Vector2.one;
    Vector2 m_pixelSize = Vector2.one;

    public void ContainX(GameObject obj)
    {
        m_containX = obj;
    }

    public void ContainY(GameObject obj)
    {
        m_containY = obj;
    }

    /// <summary>
    /// Adds to the base size; Start overwrites that base, so calls made before Start are lost.
    /// </summary>
    public void ContainX(float width)
    {
        m_pixelSize += new Vector2(width, 0.0f);
    }

    public void ContainY(float height)
    {
        m_pixelSize.y += height;
    }

    void Start()
    {
        m_transform = this.transform;

        SpriteRenderer sprite = this.GetComponent<SpriteRenderer>();
        Vector2 texSize = Vector2.one;
        // Without a SpriteRenderer the texture size stays (1,1), so sizes pass through unscaled.
        if (sprite)
        {
            texSize = new Vector2(sprite.material.mainTexture.width, sprite.material.mainTexture.height);
        }

        m_initialScale = m_transform.localScale;

        m_pixelSize = texSize;
        m_pixelSize.Scale(m_initialScale);

        m_spriteSizeInverted.x = 1.0f / texSize.x;
        m_spriteSizeInverted.y = 1.0f / texSize.y;
    }

    void Update()
    {
        Vector2 sizeOfContainement = Vector2.zero;
        if (m_containX && m_containX.GetComponent<Renderer>() != null)
        {
            sizeOfContainement.x = m_containX.GetComponent<Renderer>().bounds.size.x;
        }
        if (m_containY && m_containY.GetComponent<Renderer>() != null)
        {
            sizeOfContainement.y = m_containY.GetComponent<Renderer>().bounds.size.y;
        }

        // e.g. a 100x50 texture at scale 1 with a tracked width of 20 gives x = (100 + 20) / 100 =
        // 1.2.
        Vector2 newSize = m_pixelSize + sizeOfContainement;
        newSize.Scale(m_spriteSizeInverted);

        m_transform.localScale = newSize.WithZ(1.0f);
    }
}
