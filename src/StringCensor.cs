// Masks listed words (a TextAsset, one word a line) in text with '*', whole words, any case.
using System.Text.RegularExpressions;
using UnityEngine;

public class StringCensor
{
	private Regex m_words;

	public StringCensor(TextAsset words)
	{
		string pattern = string.Empty;
		foreach (string line in words.text.Split('\n'))
		{
			string word = line.Trim();
			if (word.Length > 0)
			{
				pattern += (pattern.Length > 0 ? "|" : string.Empty) + Regex.Escape(word);
			}
		}
		m_words = new Regex(@"\b(" + pattern + @")\b", RegexOptions.IgnoreCase);
	}

	public string CensorText(string text)
	{
		return m_words.Replace(text, match => new string('*', match.Length));
	}
}
