/*
 * Compares one framework's headers between two SDKs. It resolves both SDKs and their framework
 * header directories, then lists header names found in only one of them. It runs diff -u -b on
 * each header name found in both and streams the output with relabeled file headers. A missing
 * argument shows help instead, and a missing SDK or framework prints an error and returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Sharpie.Tooling;
using Sharpie.Xcode;

namespace Sharpie
{
	/// <summary>
	/// Compare contents of two frameworks in the SDKs.
	/// </summary>
	[Tool ("fxdiff", "Diff an entire framework of headers", 800, false, true)]
	public class FrameworkDiff : CommonTool
	{
		/// <inheritdoc />
		public override string UsageLine => "fxdiff SDK_A_NAME SDK_B_NAME FRAMEWORK_NAME";

		/// <inheritdoc cref="CommonTool.Run" />
		protected override void Run ()
		{
			var sdkA = PositionalArguments.DequeueOrDefault ();
			var sdkB = PositionalArguments.DequeueOrDefault ();
			var frameworkName = PositionalArguments.DequeueOrDefault ();

			// All three positional arguments are required, so if any is missing the base Run shows
			// help rather than failing.
			if (sdkA == null || sdkB == null || frameworkName == null) {
				CommonOptions.ShowHelp = true;
				base.Run ();
				return;
			}

			var xcodeSdkA = Application.GetFirstSdkInAnyApplication (sdkA);
			if (xcodeSdkA == null) {
				CrayonConsole.WriteLine ("<darkred>SDK not found:</darkred> {0}", sdkA);
				return;
			}

			var xcodeSdkB = Application.GetFirstSdkInAnyApplication (sdkB);
			if (xcodeSdkB == null) {
				CrayonConsole.WriteLine ("<darkred>SDK not found:</darkred> {0}", sdkB);
				return;
			}

			var frameworkA = xcodeSdkA.GetFramework (frameworkName);
			var frameworkB = xcodeSdkB.GetFramework (frameworkName);
			// Comparing the null-conditional result to true covers both a missing framework and a
			// headers directory that does not exist.
			if (frameworkA?.HeadersDirectory.DirectoryExists != true) {
				CrayonConsole.WriteLine ("<darkred>Framework does not exist:</darkred> {0} ({1})", frameworkName, sdkA);
				return;
			}
			if (frameworkB?.HeadersDirectory.DirectoryExists != true) {
				CrayonConsole.WriteLine ("<darkred>Framework does not exist:</darkred> {0} ({1})", frameworkName, sdkB);
				return;
			}

			// Headers are matched by file name only, and only top-level .h files are enumerated.
			var headersA = new HashSet<string> (Directory.EnumerateFiles (
				frameworkA.HeadersDirectory, "*.h").Select (Path.GetFileName));
			var headersB = new HashSet<string> (Directory.EnumerateFiles (
				frameworkB.HeadersDirectory, "*.h").Select (Path.GetFileName));

			var onlyInA = headersA.Except (headersB).ToList ();
			var onlyInB = headersB.Except (headersA).ToList ();

			if (onlyInA.Count > 0) {
				Console.WriteLine ("{0} exclusive headers:", xcodeSdkA.Identifier);
				foreach (var header in onlyInA)
					Console.WriteLine ("  {0}", header);
				Console.WriteLine ();
			}

			if (onlyInB.Count > 0) {
				Console.WriteLine ("{0} exclusive headers:", xcodeSdkB.Identifier);
				foreach (var header in onlyInB)
					Console.WriteLine ("  {0}", header);
				Console.WriteLine ();
			}

			// Each shared header gets its own diff process, and -b ignores changes in amounts of
			// whitespace.
			foreach (var header in headersA.Intersect (headersB)) {
				var arguments = new ProcessArguments {
					"-u", "-b", frameworkA.HeadersDirectory.Combine (header).FullPath, frameworkB.HeadersDirectory.Combine (header).FullPath,
				};

				var info = new ProcessStartInfo ("diff", arguments.ToString ()) {
					RedirectStandardOutput = true,
					UseShellExecute = false,
				};

				using var process = new Process { StartInfo = info };
				process.Start ();

				string line;
				while ((line = process.StandardOutput.ReadLine ()) != null) {
					// diff's --- and +++ lines would show full SDK paths, so they are replaced
					// with the header name and SDK identifier.
					if (line.StartsWith ("---"))
						Console.WriteLine ("--- {0} ({1})", header, xcodeSdkA.Identifier);
					else if (line.StartsWith ("+++"))
						Console.WriteLine ("+++ {0} ({1})", header, xcodeSdkB.Identifier);
					else
						Console.WriteLine (line);
				}

				// Waits only after all output has been read, and diff's exit code is not checked.
				process.WaitForExit ();
			}
		}
	}
}
