/*
 * Resizes a sprite every frame, in the editor as well, to enclose the renderers of the listed
 * active objects plus padding, symmetrically around its own position. Awake caches the inverse
 * texture size. Update gathers the bounds, then writes either the sprite's size for a sliced
 * sprite, or the transform's local scale in texture-relative units, in which case the scale is
 * what changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GUIContainAll : MonoBehaviour
{
    [SerializeField]
    GameObject[] m_containX;

    [SerializeField]
    GameObject[] m_containY;

    Transform m_transform;
    SpriteRenderer m_sprite;

    [SerializeField]
    Vector2 m_padding = Vector2.zero;

    Vector2 m_spriteSizeInverted = Vector2.one;

    // Use this for initialization
    void Awake()
    {
        m_transform = this.transform;

        m_sprite = this.GetComponent<SpriteRenderer>();
        // Falls back to (1,1) when the sprite, material or texture is missing, so sizes are then
        // used unscaled.
        Vector2 texSize = Vector2.one;

        if (m_sprite != null && m_sprite.sharedMaterial != null && m_sprite.sharedMaterial.mainTexture != null)
        {
            texSize = new Vector2(m_sprite.sharedMaterial.mainTexture.width, m_sprite.sharedMaterial.mainTexture.height);
        }

        m_spriteSizeInverted.x = 1.0f / texSize.x;
        m_spriteSizeInverted.y = 1.0f / texSize.y;
    }

    /// <summary>
    /// Resizes at once when enabled instead of waiting for the next frame.
    /// </summary>
    void OnEnable()
    {
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        bool isSlicedSprite = m_sprite != null && m_sprite.drawMode == SpriteDrawMode.Sliced;

        // An axis with an empty list keeps this starting value: the current scale, or the sprite
        // size when sliced.
        Vector2 newSize = m_transform.localScale;

        // check if we are sliced sprite AND add pixelpadding bdead on renderer size
        if (isSlicedSprite)
        {
            newSize = m_sprite.size;
        }

        // Starting with zero size at the pivot means the box always contains the object's own
        // position.
        Bounds totalSpaceForGui = new Bounds(m_transform.position, Vector3.zero);

        if (m_containX.Length > 0)
        {
            for (int i = 0; i < m_containX.Length; ++i)
            {
                GameObject c = m_containX[i];
                if (c && c.activeInHierarchy && c.GetComponent<Renderer>() != null)
                {
                    Bounds b = c.GetComponent<Renderer>().bounds;

                    totalSpaceForGui.Encapsulate(b);
                }
            }

            // Adding twice the center offset makes the size symmetric about the pivot: pivot x=0
            // and children spanning 1..3 give a box 0..3 of size 3 and center 1.5, so width = 3 +
            // padding + 3, reaching from -3 to 3.
            if (isSlicedSprite)
            {
                // This should do ->  0.5 - 0.5 + Offset    since we are already in localspace?
                newSize.x = totalSpaceForGui.size.x + m_padding.x + Mathf.Abs(totalSpaceForGui.center.x - this.transform.position.x) * 2.0f;
            }
            else
            {
                newSize.x = (totalSpaceForGui.size.x + m_padding.x + Mathf.Abs(totalSpaceForGui.center.x - this.transform.position.x) * 2.0f) * m_spriteSizeInverted.x;
            }
        }

        // The Y pass encapsulates into the same box, so the height also covers the X objects.
        if (m_containY.Length > 0)
        {
            for (int i = 0; i < m_containY.Length; ++i)
            {
                GameObject c = m_containY[i];
                if (c && c.activeInHierarchy && c.GetComponent<Renderer>() != null)
                {
                    Bounds b = c.GetComponent<Renderer>().bounds;

                    totalSpaceForGui.Encapsulate(b);
                }
            }

            if (isSlicedSprite)
            {
                // This should do ->  0.5 - 0.5 + Offset    since we are already in localspace?
                newSize.y = totalSpaceForGui.size.y + m_padding.y + Mathf.Abs(totalSpaceForGui.center.y - this.transform.position.y) * 2.0f;
            }
            else
            {
                newSize.y = (totalSpaceForGui.size.y + m_padding.y + Mathf.Abs(totalSpaceForGui.center.y - this.transform.position.y) * 2.0f) * m_spriteSizeInverted.y;
            }
        }

        // Sliced sprites are resized in world units through size; other sprites are scaled, which
        // is why their sizes were multiplied by the inverse texture size above.
        if (isSlicedSprite)
        {
            // Don't change scale :(
            m_sprite.size = newSize;
        }
        else
        {
            m_transform.localScale = newSize.WithZ(1.0f);
        }
    }
}
