/*
 * Launches the Sharpie Explorer application through the macOS open command, passes along the next
 * positional argument, and blocks until the launcher exits.
 */
using System.Diagnostics;
using Sharpie.Tooling;

namespace Sharpie
{
	/// <summary>
	/// A tool for managing the Sharpie Explorer application.
	/// </summary>
	[Tool ("explore", "Explore a PCH file or open a new instance of the Sharpie Explorer GUI application", 2, false, true)]
	internal sealed class ExplorerTool : Tool
	{
		/// <inheritdoc/>
		protected override void Run ()
		{
			const string launcher = "open";
			var arguments = new ProcessArguments ();

			arguments.Add ("-a");
			arguments.Add ("/Applications/Sharpie Explorer.app");

			arguments.Add (PositionalArguments.DequeueOrDefault ());

			var process = Process.Start (launcher, arguments.ToString ());
			process.WaitForExit ();
			// A nonzero exit code from open becomes the tool's own exit code.
			if (process.ExitCode != 0)
				throw new ExitException (process.ExitCode);
		}
	}
}
