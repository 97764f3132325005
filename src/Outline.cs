// Highlight of the SpriteRenderer on the same object: a slightly larger coloured copy drawn behind
// it (child "Outline", made on first use), shown while any team has it turned on. Nothing to configure.
using System.Collections.Generic;
using UnityEngine;

public class Outline : MonoBehaviour
{
	private const float OUTLINE_SCALE = 1.15f;

	private SpriteRenderer m_outline;
	private List<int> m_teamsOn = new List<int>();

	public void TurnOn(Color colour, int sortingOrder, int team)
	{
		if (m_outline == null)
		{
			GameObject go = new GameObject("Outline");
			go.transform.SetParent(transform, false);
			go.transform.localScale = Vector3.one * OUTLINE_SCALE;
			m_outline = go.AddComponent<SpriteRenderer>();
		}

		if (!m_teamsOn.Contains(team))
		{
			m_teamsOn.Add(team);
		}

		m_outline.sprite = GetComponent<SpriteRenderer>().sprite;
		m_outline.color = colour;
		m_outline.sortingOrder = sortingOrder - 1;
		m_outline.enabled = true;
	}

	public void TurnOff(int team)
	{
		m_teamsOn.Remove(team);
		if (m_outline != null && m_teamsOn.Count == 0)
		{
			m_outline.enabled = false;
		}
	}
}
