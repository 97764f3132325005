// Small working replacement of the PowerTools text lists: only the members the game's scripts call.
//
// Format (plain text, one item a line): a line ending in ':' names a list ("MonsterName:"), and each
// following non-empty line, trimmed, is an entry of that list until the next name line.
//   MonsterName:
//   Gloomtusk
//   The Soggy Colossus
using System.Collections.Generic;

namespace PowerTools {
	public class PowerText {
		private readonly Dictionary<string, List<string>> m_lists = new Dictionary<string, List<string>>();

		public void Parse(string text) {
			List<string> current = null;
			foreach (string rawLine in text.Split('\n')) {
				string line = rawLine.Trim();
				if (line.Length == 0)
					continue;
				if (line.EndsWith(":")) {
					string name = line.Substring(0, line.Length - 1).Trim();
					if (!m_lists.TryGetValue(name, out current)) {
						current = new List<string>();
						m_lists.Add(name, current);
					}
				} else if (current != null) {
					current.Add(line);
				}
			}
		}

		// A random entry of the named list; null when there is no such list or it is empty.
		public string GetString(string name) {
			List<string> list;
			if (!m_lists.TryGetValue(name, out list) || list.Count == 0)
				return null;
			return list[UnityEngine.Random.Range(0, list.Count)];
		}
	}
}
