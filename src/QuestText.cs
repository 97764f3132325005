// Text shown through the TextMesh on the same object.
using UnityEngine;

public class QuestText : MonoBehaviour
{
	private TextMesh m_textMesh;

	public string text
	{
		get { return GetTextMesh().text; }
		set { GetTextMesh().text = value; }
	}

	public Color color
	{
		set { GetTextMesh().color = value; }
	}

	public void SetText(string newText)
	{
		GetTextMesh().text = newText;
	}

	/// <summary>
	/// Looks up the TextMesh on first use and caches it; every accessor goes through here, so none
	/// depends on when the component was initialised.
	/// </summary>
	private TextMesh GetTextMesh()
	{
		if (m_textMesh == null)
		{
			m_textMesh = GetComponent<TextMesh>();
		}
		return m_textMesh;
	}
}
