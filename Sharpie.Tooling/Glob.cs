using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Sharpie {
	/// <summary>
	/// Path patterns: '*' matches within one path segment, '**' across segments, '?' one character,
	/// and '{a,b}' either alternative.
	/// </summary>
	public static class Glob {
		public static Regex GetRegex (string pattern)
		{
			var builder = new StringBuilder ("^");
			for (var i = 0; i < pattern.Length; i++) {
				var c = pattern [i];
				if (c == '*' && i + 1 < pattern.Length && pattern [i + 1] == '*') {
					// "**/" also matches no directory at all
					if (i + 2 < pattern.Length && pattern [i + 2] == '/') {
						builder.Append ("(.*/)?");
						i += 2;
					} else {
						builder.Append (".*");
						i++;
					}
				} else if (c == '*') {
					builder.Append ("[^/]*");
				} else if (c == '?') {
					builder.Append ("[^/]");
				} else if (c == '{') {
					builder.Append ("(");
				} else if (c == '}') {
					builder.Append (")");
				} else if (c == ',' && builder.ToString ().Count (ch => ch == '(') > builder.ToString ().Count (ch => ch == ')')) {
					builder.Append ("|");
				} else {
					builder.Append (Regex.Escape (c.ToString ()));
				}
			}
			return new Regex (builder.Append ('$').ToString ());
		}

		/// <summary>
		/// The existing files and directories under baseDirectory that match pattern, as paths
		/// joined to baseDirectory.
		/// </summary>
		public static IEnumerable<string> Expand (FilePath baseDirectory, FilePath pattern)
		{
			var root = baseDirectory.IsNull ? "." : (string)baseDirectory;
			var regex = GetRegex (pattern);
			if (!Directory.Exists (root))
				return Enumerable.Empty<string> ();

			return Directory.EnumerateFileSystemEntries (root, "*", SearchOption.AllDirectories)
				.Select (entry => Path.GetRelativePath (root, entry))
				.Where (relative => regex.IsMatch (relative))
				.OrderBy (relative => relative, System.StringComparer.Ordinal)
				.Select (relative => baseDirectory.IsNull ? relative : Path.Combine (root, relative));
		}
	}
}
