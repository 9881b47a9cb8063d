/*
 * Collects argument strings, dropping nulls, and renders them as one command line.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Sharpie {
	/// <summary>
	/// A list of process arguments; ToString joins them, quoted as a shell would need.
	/// </summary>
	public class ProcessArguments : IEnumerable<string> {
		readonly List<string> arguments = new List<string> ();

		public void Add (string arg)
		{
			if (arg != null)
				arguments.Add (arg);
		}

		public IEnumerator<string> GetEnumerator () => arguments.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		public static string Quote (string arg)
		{
			// Only non-empty arguments made of letters, digits and the listed punctuation stay
			// bare. An empty argument becomes "" so it still counts as one argument. For example,
			// a b becomes "a b", and a"b becomes "a\"b".
			if (arg.Length > 0 && arg.All (c => char.IsLetterOrDigit (c) || "-_./=:,+@%".IndexOf (c) >= 0))
				return arg;

			var builder = new StringBuilder ("\"");
			foreach (var c in arg) {
				if (c == '"' || c == '\\')
					builder.Append ('\\');
				builder.Append (c);
			}
			return builder.Append ('"').ToString ();
		}

		public override string ToString ()
		{
			return string.Join (" ", arguments.Select (Quote));
		}
	}
}
