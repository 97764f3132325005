/*
 * JSON container nodes: JSONArray keeps children in a list by position, and JSONClass keeps them
 * in a dictionary by key. Both override the shared JSONNode members for indexing, adding,
 * removing, enumerating and writing. Each offers three text forms (compact ToString, prefixed
 * ToString and space-indented ToJSON). Each also has a binary form that writes a tag byte, a child
 * count and then every child recursively. JSON.Parse only forwards to JSONNode.Parse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimpleJSON {
	public class JSONArray : JSONNode, IEnumerable {
		private List<JSONNode> m_List = new List<JSONNode>();

		public JSONArray() {
		}

		public override JSONNode this[int aIndex] {
			// Out-of-range reads, negative ones included, return a new JSONLazyCreator tied to
			// this array instead of throwing.
			get {
				if (aIndex < 0 || aIndex >= this.m_List.Count)
					return new JSONLazyCreator(this);
				return this.m_List[aIndex];
			}
			// An out-of-range write appends rather than throwing, so arr[-1] = x or arr[99] = x on
			// a three-item list both put x at index 3.
			set {
				if (aIndex < 0 || aIndex >= this.m_List.Count)
					this.m_List.Add(value);
				else
					this.m_List[aIndex] = value;
			}
		}

		public override JSONNode this[string aKey] {
			// Arrays have no keys: any string read yields a lazy creator, and any string write or
			// Add appends the value and ignores the key.
			get {
				return new JSONLazyCreator(this);
			}
			set {
				this.m_List.Add(value);
			}
		}

		public override int Count {
			get {
				return this.m_List.Count;
			}
		}

		public override void Add(string aKey, JSONNode aItem) {
			this.m_List.Add(aItem);
		}

		public override JSONNode Remove(int aIndex) {
			if (aIndex < 0 || aIndex >= this.m_List.Count)
				return null;
			JSONNode tmp = this.m_List[aIndex];
			this.m_List.RemoveAt(aIndex);
			return tmp;
		}

		/// <summary>
		/// Returns the passed node whether or not it was in the list; List.Remove drops only its
		/// first occurrence.
		/// </summary>
		public override JSONNode Remove(JSONNode aNode) {
			this.m_List.Remove(aNode); return aNode;
		}

		public override IEnumerable<JSONNode> Children {
			get {
				foreach (JSONNode N in this.m_List)
					yield return N;
			}
		}

		public IEnumerator GetEnumerator() {
			foreach (JSONNode N in m_List)
				yield return N;
		}

		public override string ToString() {
			string tmp = "[ ";
			foreach (JSONNode N in this.m_List) {
				// The opening "[ " is 2 characters, so a separator is written only after some
				// element has been added.
				if (tmp.Length > 2)
					tmp += ", ";
				tmp += N.ToString();
			}
			tmp += " ]";
			return tmp;
		}

		public override string ToString(string aPrefix) {
			string tmp = "[ ";
			foreach (JSONNode N in this.m_List) {
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + aPrefix + "   ";
				tmp += N.ToString(aPrefix + "   ");
			}

			tmp += "\n" + aPrefix + "]";
			return tmp;
		}

		/// <summary>
		/// Indents with (prefix + 1) * 2 spaces, so at prefix 0 each element sits on its own line
		/// after 2 spaces and nested values get 4.
		/// </summary>
		public override string ToJSON(int prefix) {
			string s = new string(' ', (prefix + 1) * 2);
			string tmp = "[ ";
			foreach (JSONNode N in this.m_List) {
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + s;
				tmp += N.ToJSON(prefix + 1);

			}
			tmp += "\n" + s + "]";
			return tmp;
		}

		/// <summary>
		/// Binary layout is the Array tag byte, an Int32 element count, then each element's own
		/// Serialize output, so a reader knows how many children follow.
		/// </summary>
		public override void Serialize(BinaryWriter aWriter) {
			aWriter.Write((byte)JSONBinaryTag.Array);
			aWriter.Write(m_List.Count);
			for (int i = 0; i < m_List.Count; i++) {
				m_List[i].Serialize(aWriter);
			}
		}
	}


	public class JSONClass : JSONNode, IEnumerable {
		private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		public JSONClass() {
		}

		public override JSONNode this[string aKey] {
			get {
				if (this.m_Dict.ContainsKey(aKey))
					return this.m_Dict[aKey];
				else
					return new JSONLazyCreator(this, aKey);
			}
			set {
				if (this.m_Dict.ContainsKey(aKey))
					this.m_Dict[aKey] = value;
				else
					this.m_Dict.Add(aKey, value);
			}
		}

		/// <summary>
		/// Positions follow the dictionary's enumeration order through ElementAt, which walks from
		/// the start on every call. Unlike the array, out-of-range reads return null and
		/// out-of-range writes are ignored.
		/// </summary>
		public override JSONNode this[int aIndex] {
			get {
				if (aIndex < 0 || aIndex >= this.m_Dict.Count)
					return null;
				return this.m_Dict.ElementAt(aIndex).Value;
			}
			set {
				if (aIndex < 0 || aIndex >= this.m_Dict.Count)
					return;
				string key = this.m_Dict.ElementAt(aIndex).Key;
				this.m_Dict[key] = value;
			}
		}

		public override int Count {
			get {
				return this.m_Dict.Count;
			}
		}

		/// <summary>
		/// A null or empty key stores the item under a fresh GUID string, so such items are kept
		/// but reachable only by position or enumeration. An existing key is overwritten rather
		/// than duplicated.
		/// </summary>
		public override void Add(string aKey, JSONNode aItem) {
			if (!string.IsNullOrEmpty(aKey)) {
				if (this.m_Dict.ContainsKey(aKey))
					this.m_Dict[aKey] = aItem;
				else
					this.m_Dict.Add(aKey, aItem);
			} else
				this.m_Dict.Add(Guid.NewGuid().ToString(), aItem);
		}

		public override JSONNode Remove(string aKey) {
			if (!this.m_Dict.ContainsKey(aKey))
				return null;
			JSONNode tmp = this.m_Dict[aKey];
			this.m_Dict.Remove(aKey);
			return tmp;
		}

		public override JSONNode Remove(int aIndex) {
			if (aIndex < 0 || aIndex >= this.m_Dict.Count)
				return null;
			var item = this.m_Dict.ElementAt(aIndex);
			this.m_Dict.Remove(item.Key);
			return item.Value;
		}

		public override JSONNode Remove(JSONNode aNode) {
			try {
				// Finds the first entry whose value == aNode; when none matches, First throws and
				// the catch turns that into a null return.
				var item = this.m_Dict.Where(k => k.Value == aNode).First();
				this.m_Dict.Remove(item.Key);
				return aNode;
			} catch {
				return null;
			}
		}

		public override IEnumerable<JSONNode> Children {
			get {
				foreach (KeyValuePair<string, JSONNode> N in m_Dict)
					yield return N.Value;
			}
		}

		/// <summary>
		/// Unlike Children, this yields KeyValuePair entries, so a foreach over a JSONClass sees
		/// keys as well as values.
		/// </summary>
		public IEnumerator GetEnumerator() {
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
				yield return N;
		}

		public override string ToString() {
			string tmp = "{";
			foreach (KeyValuePair<string, JSONNode> N in this.m_Dict) {
				if (tmp.Length > 2)
					tmp += ", ";
				tmp += "\"" + JSONNode.Escape(N.Key) + "\":" + N.Value.ToString();
			}
			tmp += "}";
			return tmp;
		}

		public override string ToString(string aPrefix) {
			string tmp = "{ ";
			foreach (KeyValuePair<string, JSONNode> N in this.m_Dict) {
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + aPrefix + "   ";
				tmp += "\"" + JSONNode.Escape(N.Key) + "\" : " + N.Value.ToString(aPrefix + "   ");
			}
			tmp += "\n" + aPrefix + "}";
			return tmp;
		}

		public override string ToJSON(int prefix) {
			string s = new string(' ', (prefix + 1) * 2);
			string tmp = "{ ";
			foreach (KeyValuePair<string, JSONNode> N in this.m_Dict) {
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + s;
				tmp += string.Format("\"{0}\": {1}", JSONNode.Escape(N.Key), N.Value.ToJSON(prefix + 1));
			}
			tmp += "\n" + s + "}";
			return tmp;
		}

		/// <summary>
		/// Each key is written with BinaryWriter.Write(string), which length-prefixes it, and is
		/// followed directly by its value's serialized form.
		/// </summary>
		public override void Serialize(System.IO.BinaryWriter aWriter) {
			aWriter.Write((byte)JSONBinaryTag.Class);
			aWriter.Write(m_Dict.Count);
			foreach (string K in m_Dict.Keys) {
				aWriter.Write(K);
				m_Dict[K].Serialize(aWriter);
			}
		}
	}


	public static class JSON {
		public static JSONNode Parse(string aJSON) {
			return JSONNode.Parse(aJSON);
		}
	}
}
