/*
 * Holds build settings in linked levels, each with its own dictionary and an optional parent, and
 * expands references on read. Lookups walk from a level up through its parents, and Parse builds a
 * level from xcodebuild output. Enumeration yields every key found in any level, sorted ordinally,
 * with its value expanded and split.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Sharpie.Xcode.Config {
	// Build settings in levels (project, target, xcodebuild's answer), each over its parent.
	// Values expand $(VAR), ${VAR} and $VAR from the whole configuration, and $(inherited) (or a
	// setting's reference to itself) from the parent level.
	public class XcodeConfiguration : IEnumerable<XcodeConfiguration.Item> {
		public record Item (string Key, IList<string> Values);

		/// <summary>
		/// Exactly one of the three groups matches: $(NAME), ${NAME} or bare $NAME. Example:
		/// "$(SDKROOT)/usr" captures SDKROOT in group 1.
		/// </summary>
		static readonly Regex reference = new Regex (@"\$(?:\((\w+)\)|\{(\w+)\}|([A-Za-z_]\w*))");
		readonly Dictionary<string, string> settings = new Dictionary<string, string> ();
		readonly XcodeConfiguration parent;

		public XcodeConfiguration (IEnumerable<KeyValuePair<string, string>> settings, XcodeConfiguration parent = null)
		{
			this.parent = parent;
			// A later duplicate key overwrites an earlier one, and null settings give an empty
			// level.
			foreach (var setting in settings ?? Enumerable.Empty<KeyValuePair<string, string>> ())
				this.settings [setting.Key] = setting.Value;
		}

		// Reads the `KEY = value` lines of `xcodebuild -showBuildSettings`.
		internal static XcodeConfiguration Parse (TextReader reader, XcodeConfiguration parent)
		{
			var settings = new Dictionary<string, string> ();
			string line;
			while ((line = reader.ReadLine ()) != null) {
				// A line needs leading white space and " = " to count, so headers and blank lines
				// are skipped. Example: "    ARCHS = arm64" gives ARCHS → "arm64".
				var match = Regex.Match (line, @"^\s+(\w+) = (.*)$");
				if (match.Success)
					settings [match.Groups [1].Value] = match.Groups [2].Value;
			}
			return new XcodeConfiguration (settings, parent);
		}

		/// <summary>
		/// Union removes keys that a child level shadows, so each key appears once.
		/// </summary>
		IEnumerable<string> Keys => settings.Keys.Union (parent?.Keys ?? Enumerable.Empty<string> ());

		public string EvaluateAsString (string key) => Resolve (this, key, 0);

		// The expanded value split as Xcode splits lists: on white space, honoring quotes and
		// backslashes.
		public IList<string> Evaluate (string key) => Split (EvaluateAsString (key));

		string Resolve (XcodeConfiguration level, string key, int depth)
		{
			// The depth limit stops reference cycles such as A = $(B), B = $(A) with an exception
			// instead of overflowing the stack.
			if (depth > 64)
				throw new InvalidOperationException ($"build setting {key} refers to itself");
			for (; level != null; level = level.parent) {
				// The nearest level that defines the key supplies the raw text.
				if (level.settings.TryGetValue (key, out var raw)) {
					// $(inherited) resolves the same key starting above the level that defined it,
					// not above this one.
					var parent = level.parent;
					return reference.Replace (raw, m => {
						var name = m.Groups [1].Value + m.Groups [2].Value + m.Groups [3].Value;
						// Other names resolve from the top level, so a parent's value sees child
						// overrides, and an undefined name becomes "". Example: child OTHER_CFLAGS
						// = "$(inherited) -DX" over parent "-DA" gives "-DA -DX".
						return (name == "inherited" || name == key ? Resolve (parent, key, depth + 1) : Resolve (this, name, depth + 1)) ?? "";
					});
				}
			}
			// Null means no level defines the key.
			return null;
		}

		static IList<string> Split (string value)
		{
			var items = new List<string> ();
			StringBuilder current = null;
			char quote = '\0';
			// A null value makes the lifted comparison false, so the result is an empty list.
			// Example: a "b c" d\ e gives a, b c and d e.
			for (int i = 0; i < value?.Length; i++) {
				var c = value [i];
				if (quote == '\0' && char.IsWhiteSpace (c)) {
					if (current != null)
						items.Add (current.ToString ());
					current = null;
					continue;
				}
				// The builder is created on the first non-space character, so "" still adds an
				// empty item.
				current ??= new StringBuilder ();
				// A backslash takes the next character literally, inside quotes too; a backslash
				// at the very end is kept as is.
				if (c == '\\' && i + 1 < value.Length)
					current.Append (value [++i]);
				else if (quote == '\0' && (c == '"' || c == '\''))
					quote = c;
				else if (c == quote)
					quote = '\0';
				else
					current.Append (c);
			}
			if (current != null)
				items.Add (current.ToString ());
			return items;
		}

		public IEnumerator<Item> GetEnumerator () => Keys.Order (StringComparer.Ordinal).Select (k => new Item (k, Evaluate (k))).GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}
}
