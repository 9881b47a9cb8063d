using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Sharpie.Xcode {
	/// <summary>
	/// Reads property lists: the XML form (SDKSettings.plist, Info.plist) and the old-style
	/// text form (project.pbxproj). Dictionaries become Dictionary&lt;string, object&gt;, arrays
	/// List&lt;object&gt;, and every scalar a string ("true"/"false" for booleans).
	/// </summary>
	static class PropertyList {
		public static Dictionary<string, object> ReadXml (FilePath file)
		{
			if (!file.FileExists)
				return null;
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			using (var reader = XmlReader.Create ((string) file, settings))
				return FromXml (XDocument.Load (reader).Root.Elements ().First ()) as Dictionary<string, object>;
		}

		static object FromXml (XElement e)
		{
			switch (e.Name.LocalName) {
			case "dict":
				var dict = new Dictionary<string, object> ();
				var items = e.Elements ().ToList ();
				for (int i = 0; i + 1 < items.Count; i += 2)
					dict [items [i].Value] = FromXml (items [i + 1]);
				return dict;
			case "array":
				return e.Elements ().Select (FromXml).ToList ();
			case "true":
			case "false":
				return e.Name.LocalName;
			default:
				return e.Value;
			}
		}

		public static string GetString (this Dictionary<string, object> dict, params string [] keyPath)
		{
			object value = dict;
			foreach (var key in keyPath) {
				if (!(value is Dictionary<string, object> d) || !d.TryGetValue (key, out value))
					return null;
			}
			return value as string;
		}

		public static object ParseText (string text)
		{
			int pos = 0;
			var value = ParseValue (text, ref pos);
			if (SkipSpace (text, ref pos))
				throw new FormatException ($"unexpected '{text [pos]}' at offset {pos}");
			return value;
		}

		static bool SkipSpace (string s, ref int pos)
		{
			while (pos < s.Length) {
				if (char.IsWhiteSpace (s [pos])) {
					pos++;
				} else if (string.CompareOrdinal (s, pos, "//", 0, 2) == 0) {
					var end = s.IndexOf ('\n', pos);
					pos = end < 0 ? s.Length : end + 1;
				} else if (string.CompareOrdinal (s, pos, "/*", 0, 2) == 0) {
					var end = s.IndexOf ("*/", pos + 2, StringComparison.Ordinal);
					pos = end < 0 ? s.Length : end + 2;
				} else {
					return true;
				}
			}
			return false;
		}

		static void Expect (string s, ref int pos, char c)
		{
			if (!SkipSpace (s, ref pos) || s [pos] != c)
				throw new FormatException ($"expected '{c}' at offset {pos}");
			pos++;
		}

		static object ParseValue (string s, ref int pos)
		{
			if (!SkipSpace (s, ref pos))
				throw new FormatException ("unexpected end of property list");
			switch (s [pos]) {
			case '{':
				pos++;
				var dict = new Dictionary<string, object> ();
				while (SkipSpace (s, ref pos) && s [pos] != '}') {
					var key = (string) ParseValue (s, ref pos);
					Expect (s, ref pos, '=');
					dict [key] = ParseValue (s, ref pos);
					Expect (s, ref pos, ';');
				}
				Expect (s, ref pos, '}');
				return dict;
			case '(':
				pos++;
				var list = new List<object> ();
				while (SkipSpace (s, ref pos) && s [pos] != ')') {
					list.Add (ParseValue (s, ref pos));
					if (SkipSpace (s, ref pos) && s [pos] == ',')
						pos++;
				}
				Expect (s, ref pos, ')');
				return list;
			case '"':
				var builder = new StringBuilder ();
				for (pos++; pos < s.Length && s [pos] != '"'; pos++) {
					if (s [pos] == '\\' && ++pos < s.Length) {
						switch (s [pos]) {
						case 'n': builder.Append ('\n'); break;
						case 't': builder.Append ('\t'); break;
						default: builder.Append (s [pos]); break;
						}
					} else {
						builder.Append (s [pos]);
					}
				}
				Expect (s, ref pos, '"');
				return builder.ToString ();
			default:
				var start = pos;
				while (pos < s.Length && (char.IsLetterOrDigit (s [pos]) || "_$/:.-+<>".IndexOf (s [pos]) >= 0))
					pos++;
				if (pos == start)
					throw new FormatException ($"unexpected '{s [pos]}' at offset {pos}");
				return s.Substring (start, pos - start);
			}
		}
	}
}
