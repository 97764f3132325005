// Small working replacement of the SimpleJSON library's base: JSONNode, JSONData, JSONLazyCreator and JSONBinaryTag, which the game's JSONArray and JSONClass (src/SimpleJSON) build on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SimpleJSON {
	// First byte of each node's binary form.
	public enum JSONBinaryTag {
		Array = 1,
		Class = 2,
		Value = 3,
		DoubleValue = 4,
		BoolValue = 5,
		NullValue = 6
	}

	// A JSON value. Containers (JSONArray, JSONClass) override the members they support; on other
	// nodes reads give null, nothing or "" and writes do nothing.
	// A missing key or index reads as a JSONLazyCreator, which == null (as does the JSON literal null).
	public class JSONNode {
		public virtual JSONNode this[int aIndex] {
			get { return null; }
			set { }
		}

		public virtual JSONNode this[string aKey] {
			get { return null; }
			set { }
		}

		public virtual string Value {
			get { return ""; }
			set { }
		}

		public virtual int Count {
			get { return 0; }
		}

		public virtual void Add(string aKey, JSONNode aItem) {
		}

		public void Add(JSONNode aItem) {
			Add("", aItem);
		}

		public virtual JSONNode Remove(string aKey) {
			return null;
		}

		public virtual JSONNode Remove(int aIndex) {
			return null;
		}

		public virtual JSONNode Remove(JSONNode aNode) {
			return null;
		}

		public virtual IEnumerable<JSONNode> Children {
			get { yield break; }
		}

		// Same as ToString for single values; containers write one child a line after the prefix.
		public virtual string ToString(string aPrefix) {
			return ToString();
		}

		// Same as ToString for single values; containers indent with spaces.
		public virtual string ToJSON(int prefix) {
			return ToString();
		}

		public virtual void Serialize(BinaryWriter aWriter) {
		}

		// The value read as a number, cut to a whole number; 0 when it is not a number.
		public int AsInt {
			get {
				double v;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (int)v : 0;
			}
		}

		public virtual JSONArray AsArray {
			get { return this as JSONArray; }
		}

		public static implicit operator JSONNode(string s) {
			return new JSONData(s);
		}

		public static bool operator ==(JSONNode a, object b) {
			if (a is null || b is null)
				return IsNullLike(a) && IsNullLike(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b) {
			return !(a == b);
		}

		public override bool Equals(object obj) {
			return this == obj;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		private static bool IsNullLike(object o) {
			return o is null || o is JSONLazyCreator || (o is JSONData d && d.IsNull);
		}

		// The text between the quotes of a JSON string.
		public static string Escape(string aText) {
			StringBuilder sb = new StringBuilder();
			foreach (char c in aText) {
				switch (c) {
				case '\\': sb.Append("\\\\"); break;
				case '"': sb.Append("\\\""); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ')
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
				}
			}
			return sb.ToString();
		}

		// Reads one JSON value (object, array, string, number, true, false, null) filling the whole
		// text; throws FormatException on anything else.
		public static JSONNode Parse(string aJSON) {
			int pos = 0;
			JSONNode node = ParseValue(aJSON, ref pos);
			SkipSpace(aJSON, ref pos);
			if (pos != aJSON.Length)
				throw Error("unexpected text", pos);
			return node;
		}

		private static readonly Regex NumberPattern = new Regex(@"^-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?$");

		private static JSONNode ParseValue(string s, ref int pos) {
			SkipSpace(s, ref pos);
			if (pos >= s.Length)
				throw Error("unexpected end", pos);
			char c = s[pos];
			if (c == '{') {
				JSONClass obj = new JSONClass();
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == '}') {
					pos++;
					return obj;
				}
				while (true) {
					SkipSpace(s, ref pos);
					if (pos >= s.Length || s[pos] != '"')
						throw Error("expected a key", pos);
					string key = ParseString(s, ref pos);
					SkipSpace(s, ref pos);
					Expect(s, ref pos, ':');
					obj[key] = ParseValue(s, ref pos);
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',') {
						pos++;
						continue;
					}
					Expect(s, ref pos, '}');
					return obj;
				}
			}
			if (c == '[') {
				JSONArray arr = new JSONArray();
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ']') {
					pos++;
					return arr;
				}
				while (true) {
					arr.Add(ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',') {
						pos++;
						continue;
					}
					Expect(s, ref pos, ']');
					return arr;
				}
			}
			if (c == '"')
				return new JSONData(ParseString(s, ref pos));

			int start = pos;
			while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '-' || s[pos] == '+' || s[pos] == '.'))
				pos++;
			string token = s.Substring(start, pos - start);
			if (token == "true" || token == "false")
				return new JSONData(token, JSONData.Kind.Bool);
			if (token == "null")
				return new JSONData(token, JSONData.Kind.Null);
			if (NumberPattern.IsMatch(token))
				return new JSONData(token, JSONData.Kind.Number);
			throw Error("unexpected value", start);
		}

		// pos is at the opening quote; returns the unescaped text and leaves pos after the closing quote.
		private static string ParseString(string s, ref int pos) {
			StringBuilder sb = new StringBuilder();
			pos++;
			while (true) {
				if (pos >= s.Length)
					throw Error("unterminated string", pos);
				char c = s[pos++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\') {
					sb.Append(c);
					continue;
				}
				if (pos >= s.Length)
					throw Error("unterminated string", pos);
				char e = s[pos++];
				switch (e) {
				case '"': case '\\': case '/': sb.Append(e); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'u':
					int code;
					if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
						throw Error("bad \\u escape", pos);
					sb.Append((char)code);
					pos += 4;
					break;
				default:
					throw Error("bad escape", pos - 1);
				}
			}
		}

		private static void SkipSpace(string s, ref int pos) {
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				pos++;
		}

		private static void Expect(string s, ref int pos, char c) {
			if (pos >= s.Length || s[pos] != c)
				throw Error("expected '" + c + "'", pos);
			pos++;
		}

		private static FormatException Error(string what, int pos) {
			return new FormatException("JSON parse: " + what + " at " + pos);
		}
	}

	// A single value: a string, a number, true/false or null (numbers and literals keep their text).
	public class JSONData : JSONNode {
		internal enum Kind { String, Number, Bool, Null }

		private string m_Data;
		private Kind m_Kind;

		public JSONData(string aData) : this(aData, Kind.String) {
		}

		internal JSONData(string aData, Kind aKind) {
			m_Data = aData;
			m_Kind = aKind;
		}

		internal bool IsNull {
			get { return m_Kind == Kind.Null; }
		}

		// Setting the value makes it a string.
		public override string Value {
			get { return m_Data; }
			set {
				m_Data = value;
				m_Kind = Kind.String;
			}
		}

		public override string ToString() {
			return m_Kind == Kind.String ? "\"" + Escape(m_Data) + "\"" : m_Data;
		}

		// Tag byte, then the string (length-prefixed), the number as a double or the bool; null has the tag only.
		public override void Serialize(BinaryWriter aWriter) {
			switch (m_Kind) {
			case Kind.String:
				aWriter.Write((byte)JSONBinaryTag.Value);
				aWriter.Write(m_Data);
				break;
			case Kind.Number:
				aWriter.Write((byte)JSONBinaryTag.DoubleValue);
				aWriter.Write(double.Parse(m_Data, NumberStyles.Float, CultureInfo.InvariantCulture));
				break;
			case Kind.Bool:
				aWriter.Write((byte)JSONBinaryTag.BoolValue);
				aWriter.Write(m_Data == "true");
				break;
			default:
				aWriter.Write((byte)JSONBinaryTag.NullValue);
				break;
			}
		}
	}

	// What a missing key or index reads as: equals null, and writing into it (by key, by index,
	// Add, Value or AsArray) creates the node and puts it into the container it was read from.
	public class JSONLazyCreator : JSONNode {
		private readonly JSONNode m_Node;
		private readonly string m_Key;

		public JSONLazyCreator(JSONNode aNode) {
			m_Node = aNode;
		}

		public JSONLazyCreator(JSONNode aNode, string aKey) {
			m_Node = aNode;
			m_Key = aKey;
		}

		private T Set<T>(T aVal) where T : JSONNode {
			if (m_Key == null)
				m_Node.Add(aVal);
			else
				m_Node.Add(m_Key, aVal);
			return aVal;
		}

		public override JSONNode this[int aIndex] {
			get { return new JSONLazyCreator(this); }
			set { Set(new JSONArray()).Add(value); }
		}

		public override JSONNode this[string aKey] {
			get { return new JSONLazyCreator(this, aKey); }
			set { Set(new JSONClass()).Add(aKey, value); }
		}

		public override string Value {
			get { return ""; }
			set { Set(new JSONData(value)); }
		}

		public override void Add(string aKey, JSONNode aItem) {
			if (string.IsNullOrEmpty(aKey))
				Set(new JSONArray()).Add(aItem);
			else
				Set(new JSONClass()).Add(aKey, aItem);
		}

		public override JSONArray AsArray {
			get { return Set(new JSONArray()); }
		}

		public override string ToString() {
			return "null";
		}
	}
}
