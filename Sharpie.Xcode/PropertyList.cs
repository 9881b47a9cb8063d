/*
 * Turns both plist forms into one tree of dictionaries, lists and strings. ReadXml reads an XML
 * file. ParseText reads old-style text by recursive descent: ParseValue and Expect advance a
 * shared position passed by ref, and SkipSpace runs before each token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Sharpie.Xcode {
	// Reads XML property lists and the old-style text form (project.pbxproj): dictionaries become
	// Dictionary<string, object>, arrays List<object>, scalars strings ("true"/"false" for booleans).
	static class PropertyList {
		public static Dictionary<string, object> ReadXml (FilePath file)
		{
			// A missing file gives null rather than an exception, and callers rely on ?. for that.
			if (!file.FileExists)
				return null;
			// The DOCTYPE of plist files is ignored and no external resource is resolved.
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			using (var reader = XmlReader.Create ((string) file, settings))
				return FromXml (XDocument.Load (reader).Root.Elements ().First ()) as Dictionary<string, object>;
		}

		static object FromXml (XElement e)
		{
			var items = e.Elements ().ToList ();
			switch (e.Name.LocalName) {
			case "dict":
				var dict = new Dictionary<string, object> ();
				// Keys and values alternate; a key with no value after it is dropped.
				for (int i = 0; i + 1 < items.Count; i += 2)
					dict [items [i].Value] = FromXml (items [i + 1]);
				return dict;
			case "array":
				return items.Select (FromXml).ToList ();
			case "true":
			case "false":
				// Booleans are empty elements, so their element name is the value; string,
				// integer, real, date and data fall through to their text.
				return e.Name.LocalName;
			}
			return e.Value;
		}

		public static string GetString (this Dictionary<string, object> dict, params string [] keyPath)
		{
			// Each key descends one nested dictionary. Example: GetString("a", "b") reads
			// dict["a"]["b"]; any missing step or a non-string end gives null.
			object value = dict;
			foreach (var key in keyPath) {
				if (!(value is Dictionary<string, object> d) || !d.TryGetValue (key, out value))
					return null;
			}
			return value as string;
		}

		public static object ParseText (string s)
		{
			int pos = 0;
			var value = ParseValue (s, ref pos);
			// Anything other than space or comments after the top value is an error.
			if (SkipSpace (s, ref pos))
				throw new FormatException ($"unexpected '{s [pos]}' at offset {pos}");
			return value;
		}

		// Skips white space and comments; false at the end of the text.
		static bool SkipSpace (string s, ref int pos)
		{
			while (pos < s.Length) {
				if (char.IsWhiteSpace (s [pos])) {
					pos++;
				} else if (s [pos] == '/' && pos + 1 < s.Length && (s [pos + 1] == '/' || s [pos + 1] == '*')) {
					var close = s [pos + 1] == '*' ? "*/" : "\n";
					var end = s.IndexOf (close, pos + 2, StringComparison.Ordinal);
					pos = end < 0 ? s.Length : end + close.Length;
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
			var start = pos;
			switch (s [pos++]) {
			case '{':
				var dict = new Dictionary<string, object> ();
				// Entries take the form key = value;. Example: { isa = PBXGroup; children = (A,
				// B,); }.
				while (SkipSpace (s, ref pos) && s [pos] != '}') {
					var key = (string) ParseValue (s, ref pos);
					Expect (s, ref pos, '=');
					dict [key] = ParseValue (s, ref pos);
					Expect (s, ref pos, ';');
				}
				Expect (s, ref pos, '}');
				return dict;
			case '(':
				var list = new List<object> ();
				while (SkipSpace (s, ref pos) && s [pos] != ')') {
					list.Add (ParseValue (s, ref pos));
					// The comma is optional, which also allows a trailing comma before ).
					if (SkipSpace (s, ref pos) && s [pos] == ',')
						pos++;
				}
				Expect (s, ref pos, ')');
				return list;
			case '"':
				var builder = new StringBuilder ();
				for (; pos < s.Length && s [pos] != '"'; pos++) {
					// \n and \t become control characters, and any other escaped character is
					// kept, e.g. \" gives ".
					if (s [pos] == '\\' && ++pos < s.Length)
						builder.Append (s [pos] == 'n' ? '\n' : s [pos] == 't' ? '\t' : s [pos]);
					else
						builder.Append (s [pos]);
				}
				// An unclosed string reaches the end of the text, and Expect then throws.
				Expect (s, ref pos, '"');
				return builder.ToString ();
			}
			// The switch has already consumed a character, so pos goes back to start. A bare word
			// runs over letters, digits and these symbols, so <group> and $(SRCROOT) are single
			// tokens.
			for (pos = start; pos < s.Length && (char.IsLetterOrDigit (s [pos]) || "_$/:.-+<>".IndexOf (s [pos]) >= 0); pos++)
				;
			// A character that starts no value, such as a stray ';', is reported here.
			if (pos == start)
				throw new FormatException ($"unexpected '{s [pos]}' at offset {pos}");
			return s.Substring (start, pos - start);
		}
	}
}
