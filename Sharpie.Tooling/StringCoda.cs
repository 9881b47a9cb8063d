/*
 * Splits text into word-wrapped lines for help output.
 */
using System.Collections.Generic;
using System.Text;

namespace Sharpie {
	public static class StringCoda {
		/// <summary>
		/// Word-wraps text to the given widths. Blank-line separated paragraphs stay separated by
		/// an empty line.
		/// </summary>
		public static IEnumerable<string> WrappedLines (string text, int firstLineWidth, int otherLinesWidth)
		{
			// Only the first emitted line uses firstLineWidth. After that, width switches to
			// otherLinesWidth.
			var width = firstLineWidth;
			var paragraphs = text.Replace ("\r\n", "\n").Split ("\n\n");
			for (var p = 0; p < paragraphs.Length; p++) {
				if (p > 0)
					yield return string.Empty;

				var line = new StringBuilder ();
				foreach (var word in paragraphs [p].Split (new [] { ' ', '\n', '\t' }, System.StringSplitOptions.RemoveEmptyEntries)) {
					// A word longer than the width is never split; it goes alone on its own line.
					if (line.Length > 0 && line.Length + 1 + word.Length > width) {
						yield return line.ToString ();
						line.Clear ();
						width = otherLinesWidth;
					}
					if (line.Length > 0)
						line.Append (' ');
					line.Append (word);
				}
				if (line.Length > 0) {
					yield return line.ToString ();
					// Setting the width here means later paragraphs also start at otherLinesWidth.
					width = otherLinesWidth;
				}
			}
		}
	}
}
