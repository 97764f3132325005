// A range set in the scene (m_min, m_max); Randomise picks a value in it, read back through (int).
using System;
using UnityEngine;

[Serializable]
public struct MinMaxRange
{
	[SerializeField] private float m_min;
	[SerializeField] private float m_max;
	private float m_value;

	public MinMaxRange(float value)
	{
		m_min = value;
		m_max = value;
		m_value = value;
	}

	public float Min { get { return m_min; } }
	public float Max { get { return m_max; } }

	public float GetRandom()
	{
		return UnityEngine.Random.Range(m_min, m_max);
	}

	public void Randomise()
	{
		m_value = GetRandom();
	}

	public bool IsZero()
	{
		return m_min == 0 && m_max == 0;
	}

	public float Lerp(float ratio)
	{
		return Mathf.Lerp(m_min, m_max, ratio);
	}

	public static explicit operator int(MinMaxRange range)
	{
		return Mathf.RoundToInt(range.m_value);
	}
}
