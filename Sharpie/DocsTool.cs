/*
 * Opens the documentation with the macOS `open` command, waits for it, and turns a non-zero exit
 * code into an ExitException.
 */
using System.Diagnostics;
using Sharpie.Tooling;

namespace Sharpie
{
	/// <summary>
	/// Opens the Objective Sharpie documentation.
	/// </summary>
	[Tool ("docs", "Open the Objective Sharpie documentation", 107, false, false)]
	sealed class DocsTool : BuiltinTool
	{
		public static string DocsUri => "https://docs.vendor.example/objective-sharpie";

		protected override void Run ()
		{
			base.Run ();

			var process = Process.Start ("open", DocsUri);
			process.WaitForExit ();
			// The exit code of `open` becomes the tool's own exit code.
			if (process.ExitCode != 0)
				throw new ExitException (process.ExitCode);
		}
	}
}
