// A rectangle kept as its min and max corners, read and set by centre, size or edges.
using UnityEngine;

public struct RectCentered
{
	private Vector2 m_min;
	private Vector2 m_max;

	public RectCentered(float centerX, float centerY, float width, float height)
	{
		m_min = new Vector2(centerX - width * 0.5f, centerY - height * 0.5f);
		m_max = new Vector2(centerX + width * 0.5f, centerY + height * 0.5f);
	}

	public Vector2 Min { get { return m_min; } set { m_min = value; } }
	public Vector2 Max { get { return m_max; } set { m_max = value; } }
	public float MinX { get { return m_min.x; } }
	public float MinY { get { return m_min.y; } }
	public float MaxX { get { return m_max.x; } }
	public float MaxY { get { return m_max.y; } set { m_max.y = value; } }

	public Vector2 Center
	{
		get { return (m_min + m_max) * 0.5f; }
		set
		{
			Vector2 offset = value - Center;
			m_min += offset;
			m_max += offset;
		}
	}

	public Vector2 Size
	{
		get { return m_max - m_min; }
		set
		{
			Vector2 center = Center;
			m_min = center - value * 0.5f;
			m_max = center + value * 0.5f;
		}
	}

	public float Width
	{
		get { return m_max.x - m_min.x; }
		set { Size = new Vector2(value, Height); }
	}

	public float Height
	{
		get { return m_max.y - m_min.y; }
		set { Size = new Vector2(Width, value); }
	}

	// Grows to contain the circle
	public void Encapsulate(Vector2 point, float radius)
	{
		m_min = Vector2.Min(m_min, point - Vector2.one * radius);
		m_max = Vector2.Max(m_max, point + Vector2.one * radius);
	}

	// Grows towards containing the circle by ratio (0..1): the circle moves in from the nearest point
	// of 'from' and grows from nothing, so the rect widens smoothly to reveal it.
	public void EncapsulateLerp(Vector2 point, float radius, RectCentered from, float ratio)
	{
		ratio = Mathf.Clamp01(ratio);
		Vector2 start = new Vector2(Mathf.Clamp(point.x, from.MinX, from.MaxX), Mathf.Clamp(point.y, from.MinY, from.MaxY));
		Encapsulate(Vector2.Lerp(start, point, ratio), radius * ratio);
	}
}
