/*
 * Writes format strings whose colour-named tags switch the console foreground colour, on standard
 * output or standard error. Write formats the text and then walks the tag matches: text between
 * tags is written unchanged, an opening tag pushes a colour, a closing tag pops one, and the top
 * of the stack becomes the current colour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Sharpie {
	/// <summary>
	/// Writes text with &lt;color&gt;...&lt;/color&gt; markup (tags may nest) as console colours.
	/// A tag that names no console colour is written as plain text.
	/// </summary>
	public static class CrayonConsole {
		public static CrayonWriter Out { get; } = new CrayonWriter (false);

		public static CrayonWriter Error { get; } = new CrayonWriter (true);

		public static void WriteLine () => Out.WriteLine ();

		public static void WriteLine (string format, params object [] args) => Out.WriteLine (format, args);

		public static void Write (string format, params object [] args) => Out.Write (format, args);
	}

	public class CrayonWriter {
		/// <summary>
		/// Only lowercase tag names match, so "&lt;Red&gt;" is always written as literal text.
		/// </summary>
		static readonly Regex tagRegex = new Regex (@"<(/?)([a-z]+)>", RegexOptions.Compiled);

		readonly bool error;

		public CrayonWriter (bool error)
		{
			this.error = error;
		}

		TextWriter Writer => error ? Console.Error : Console.Out;

		/// <summary>
		/// A redirected stream still gets recognised tags removed, but no colour changes.
		/// </summary>
		bool UseColor => !(error ? Console.IsErrorRedirected : Console.IsOutputRedirected);

		public void WriteLine () => Writer.WriteLine ();

		public void WriteLine (string format, params object [] args)
		{
			Write (format, args);
			Writer.WriteLine ();
		}

		public void Write (string format, params object [] args)
		{
			// With no args the text skips string.Format, so braces in it are kept.
			var text = args == null || args.Length == 0 ? format : string.Format (format, args);
			var colors = new Stack<ConsoleColor> ();
			var start = 0;
			foreach (Match match in tagRegex.Matches (text)) {
				// An unknown name leaves start unchanged, so the tag stays in the next chunk of
				// written text.
				if (!Enum.TryParse (match.Groups [2].Value, true, out ConsoleColor color))
					continue;
				var closing = match.Groups [1].Length > 0;
				// A closing tag with nothing open stays as literal text. Any known closing name
				// pops the top colour, whatever it is.
				if (closing && colors.Count == 0)
					continue;

				// For "<red>a</red>b": writes "", pushes Red, writes "a", pops and resets, then
				// writes "b" at the end.
				Writer.Write (text.Substring (start, match.Index - start));
				start = match.Index + match.Length;
				if (closing)
					colors.Pop ();
				else
					colors.Push (color);

				if (UseColor) {
					if (colors.Count == 0)
						Console.ResetColor ();
					else
						Console.ForegroundColor = colors.Peek ();
				}
			}
			Writer.Write (text.Substring (start));
			// Unclosed tags are reset here so their colour does not carry into later output.
			if (UseColor && colors.Count > 0)
				Console.ResetColor ();
		}
	}
}
