// A shuffled bag of indexes into a list: each index is in the bag in proportion to its item's
// weight (the lightest positive weight once). Next draws from the bag and refills it when empty.
using System.Collections.Generic;
using UnityEngine;

public class WeightedShuffledIndex
{
	private List<int> m_counts = new List<int>();
	private List<int> m_bag = new List<int>();

	public void SetWeights<T>(IList<T> items, System.Func<T, float> weight)
	{
		float lightest = float.MaxValue;
		foreach (T item in items)
		{
			if (weight(item) > 0)
			{
				lightest = Mathf.Min(lightest, weight(item));
			}
		}

		m_counts.Clear();
		foreach (T item in items)
		{
			m_counts.Add(weight(item) > 0 ? Mathf.RoundToInt(weight(item) / lightest) : 0);
		}
		m_bag.Clear();
	}

	public int Next()
	{
		if (m_bag.Count == 0)
		{
			for (int i = 0; i < m_counts.Count; i++)
			{
				for (int n = 0; n < m_counts[i]; n++)
				{
					m_bag.Add(i);
				}
			}
		}

		int pick = UnityEngine.Random.Range(0, m_bag.Count);
		int index = m_bag[pick];
		m_bag[pick] = m_bag[m_bag.Count - 1];
		m_bag.RemoveAt(m_bag.Count - 1);
		return index;
	}
}
