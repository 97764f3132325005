// A list of sources each with a time value. No caller ticks it: Game stores weld times
// (Add) and SystemPool counts uses (AddAdditive).
using System.Collections.Generic;

public class TimedList<T>
{
	public class TimedListItem
	{
		public T m_Source;
		public float m_TimeRemaining;
	}

	private List<TimedListItem> m_list = new List<TimedListItem>();

	// Sets the source's time, adding it if new
	public void Add(T source, float time)
	{
		GetItem(source).m_TimeRemaining = time;
	}

	// Adds to the source's time, adding it if new
	public void AddAdditive(T source, float time)
	{
		GetItem(source).m_TimeRemaining += time;
	}

	public List<TimedListItem> GetList()
	{
		return m_list;
	}

	public void Clear()
	{
		m_list.Clear();
	}

	private TimedListItem GetItem(T source)
	{
		TimedListItem item = m_list.Find(entry => EqualityComparer<T>.Default.Equals(entry.m_Source, source));
		if (item == null)
		{
			item = new TimedListItem() { m_Source = source };
			m_list.Add(item);
		}
		return item;
	}
}
