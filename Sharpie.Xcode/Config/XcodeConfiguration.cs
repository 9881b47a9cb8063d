using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Sharpie.Xcode.Config {
	/// <summary>
	/// Build settings in levels (project, target, xcodebuild's answer), each level over its
	/// parent. Values expand $(VAR), ${VAR} and $VAR from the whole configuration, and
	/// $(inherited) (or a setting's reference to itself) from the parent level.
	/// </summary>
	public class XcodeConfiguration : IEnumerable<XcodeConfiguration.Item> {
		public sealed class Item {
			public string Key { get; }
			public IList<string> Values { get; }

			internal Item (string key, IList<string> values)
			{
				Key = key;
				Values = values;
			}
		}

		static readonly Regex reference = new Regex (@"\$(?:\((\w+)\)|\{(\w+)\}|([A-Za-z_]\w*))");
		readonly Dictionary<string, string> settings = new Dictionary<string, string> ();

		public XcodeConfiguration Parent { get; }

		public XcodeConfiguration (IEnumerable<KeyValuePair<string, string>> settings, XcodeConfiguration parent = null)
		{
			Parent = parent;
			foreach (var setting in settings ?? Enumerable.Empty<KeyValuePair<string, string>> ())
				this.settings [setting.Key] = setting.Value;
		}

		/// <summary>
		/// Reads the <c>KEY = value</c> lines of <c>xcodebuild -showBuildSettings</c>.
		/// </summary>
		public static XcodeConfiguration Parse (TextReader reader, XcodeConfiguration parent = null)
		{
			var settings = new Dictionary<string, string> ();
			string line;
			while ((line = reader.ReadLine ()) != null) {
				var match = Regex.Match (line, @"^\s+(\w+) = (.*)$");
				if (match.Success)
					settings [match.Groups [1].Value] = match.Groups [2].Value;
			}
			return new XcodeConfiguration (settings, parent);
		}

		public IEnumerable<string> Keys => settings.Keys.Union (Parent?.Keys ?? Enumerable.Empty<string> ());

		/// <summary>
		/// The expanded value, or null when the setting is unset.
		/// </summary>
		public string EvaluateAsString (string key) => Resolve (this, key, 0);

		/// <summary>
		/// The expanded value split as Xcode splits lists: on whitespace, honoring quotes and
		/// backslashes. Empty when unset.
		/// </summary>
		public IList<string> Evaluate (string key) => Split (EvaluateAsString (key));

		string Resolve (XcodeConfiguration level, string key, int depth)
		{
			if (depth > 64)
				throw new InvalidOperationException ($"build setting {key} refers to itself");
			for (; level != null; level = level.Parent) {
				if (level.settings.TryGetValue (key, out var raw)) {
					var parent = level.Parent;
					return reference.Replace (raw, m => {
						var name = m.Groups [1].Value + m.Groups [2].Value + m.Groups [3].Value;
						return (name == "inherited" || name == key ? Resolve (parent, key, depth + 1) : Resolve (this, name, depth + 1)) ?? "";
					});
				}
			}
			return null;
		}

		public static IList<string> Split (string value)
		{
			var items = new List<string> ();
			if (value == null)
				return items;
			StringBuilder current = null;
			char quote = '\0';
			for (int i = 0; i < value.Length; i++) {
				var c = value [i];
				if (quote == '\0' && char.IsWhiteSpace (c)) {
					if (current != null)
						items.Add (current.ToString ());
					current = null;
					continue;
				}
				current ??= new StringBuilder ();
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

		public IEnumerator<Item> GetEnumerator ()
		{
			return Keys.OrderBy (k => k, StringComparer.Ordinal).Select (k => new Item (k, Evaluate (k))).GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}
}
