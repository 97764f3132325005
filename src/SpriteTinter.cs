// Tints the SpriteRenderer on the same object towards a colour (the tint's alpha is its strength)
// and flashes it. Nothing to configure; the object needs a SpriteRenderer.
using UnityEngine;

public class SpriteTinter : MonoBehaviour
{
	public class FlashTintData
	{
		public Color m_colour;
		public float m_duration;
		public float m_rate;
	}

	private Color m_tint = Color.clear;
	private FlashTintData m_flash;
	private float m_flashTime;
	private SpriteRenderer m_sprite;
	private Color m_spriteColour;
	private bool m_applied;

	public void AddTint(Color colour)
	{
		m_tint = colour;
		Apply();
	}

	public Color GetCurrentTint()
	{
		return m_tint;
	}

	public void Clear()
	{
		m_tint = Color.clear;
		m_flash = null;
		Apply();
	}

	public void StartFlash(FlashTintData data)
	{
		m_flash = data;
		m_flashTime = 0;
		Apply();
	}

	private void Update()
	{
		if (m_flash != null)
		{
			m_flashTime += Time.deltaTime;
			if (m_flashTime >= m_flash.m_duration)
			{
				m_flash = null;
			}
			Apply();
		}
	}

	// The flash colour shows for m_rate seconds, then the tint for m_rate seconds, and so on.
	private void Apply()
	{
		Color tint = m_tint;
		if (m_flash != null && Mathf.FloorToInt(m_flashTime / m_flash.m_rate) % 2 == 0)
		{
			tint = m_flash.m_colour;
		}

		if (m_sprite == null)
		{
			m_sprite = GetComponent<SpriteRenderer>();
		}
		if (!m_applied)
		{
			m_spriteColour = m_sprite.color;
		}
		m_applied = tint.a > 0;
		m_sprite.color = Color.Lerp(m_spriteColour, tint.WithAlpha(m_spriteColour.a), tint.a);
	}
}
