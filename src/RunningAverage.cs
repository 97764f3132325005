/// <summary>
/// Keeps a running sum and count; the average is NaN until a value is added.
/// </summary>
public struct RunningAverage
{
	private float m_total;
	private int m_count;

	public void AddValue(float value)
	{
		m_total += value;
		m_count++;
	}

	public float GetAverage()
	{
		return m_total / m_count;
	}
}
