/*
 * Reports on Xcode installations known to Application: it lists their SDKs with architectures,
 * prints one SDK's location, or lists one SDK's frameworks as tab-separated name and path. The -x
 * option hands extra Xcode roots to Application.Register, and every action then queries
 * Application's static lookups. A missing SDK or a failure while reading installations prints to
 * standard error and ends through ExitException with code 1.
 */
using System;
using System.Linq;

using Sharpie.Xcode;
using Sharpie.Tooling;

namespace Sharpie
{
	[Tool ("xcode", "Get information about Xcode installations and available SDKs.", 100, false, false)]
	public class XcodeTool : BuiltinTool
	{
		class XcodeOptionSection : OptionSection {
			public XcodeOptionSection ()
				: base ("Xcode Options")
			{
			}

			/// <summary>
			/// This is a method rather than a property, so each -x value goes to
			/// Application.Register instead of being stored in the section.
			/// </summary>
			[Option ('x', "xcode", "XCODE_ROOT", "Search only for SDKs within this specified Xcode paths. May be specified multiple times.")]
			public void SetTargetXcode (Application xcode)
			{
				Application.Register (xcode);
			}

			[Option ("sdks", "List all available Xcode SDKs. Pass -verbose for more details.")]
			public bool ShowSdks { get; set; }

			[Option ("sdkpath", "SDK", "Output the path of the SDK")]
			public string SdkPath { get; set; }

			[Option ("frameworks", "SDK", "List all available framework directories in a given SDK.")]
			public string ShowFrameworks { get; set; }
		}

		XcodeOptionSection Options { get; } = new XcodeOptionSection ();

		/// <summary>
		/// Only one action runs, in the order --sdks, --sdkpath, --frameworks. With none given,
		/// help is printed and the exit code is 1.
		/// </summary>
		protected override void Run ()
		{
			base.Run ();

			if (Options.ShowSdks) {
				ShowSdks ();
			} else if (Options.SdkPath != null) {
				ShowSdkPath (Options.SdkPath);
			} else if (Options.ShowFrameworks != null) {
				ShowFrameworks (Options.ShowFrameworks);
			} else {
				// WriteHelp on the exception asks for help output along with the exit code, so a
				// bare "sharpie xcode" shows usage.
				throw new Tool.ExitException (1) { WriteHelp = true };
			}
		}

		/// <summary>
		/// Two passes are needed: the first finds the widest SDK identifier and architecture
		/// identifier so that the second can pad the columns into alignment.
		/// </summary>
		void ShowSdks (System.Collections.Generic.IEnumerable<Sdk> sdks, bool verbose = false)
		{
			var sdkArray = sdks.ToArray ();
			// Both widths start at zero and grow to the longest identifier seen, so an empty SDK
			// list prints nothing.
			var sdkLabelLen = 0; // longest :)
			var archLen = 0;

			foreach (var sdk in sdkArray) {
				sdkLabelLen = Math.Max (sdk.Identifier.Length, sdkLabelLen);
				foreach (var arch in sdk.Architectures)
					archLen = Math.Max (arch.Identifier.Length, archLen);
			}

			foreach (var sdk in sdkArray) {
				if (verbose) Console.Write ("    ");
				// With identifiers of 11 and 13 characters, the shorter is padded to 13, which
				// aligns the arch column.
				CrayonConsole.Write ("<darkblue>sdk:</darkblue> {0}    <darkgreen>arch:</darkgreen> ", sdk.Identifier.PadRight (sdkLabelLen));
				// Each architecture takes its width plus two, so with x86_64 (6) as the widest,
				// every entry fills 8 columns.
				foreach (var arch in sdk.Architectures)
					Console.Write (arch.Identifier.PadRight (archLen + 2));
				Console.WriteLine ();
				if (verbose) {
					CrayonConsole.WriteLine ("         <darkgray>{0}</darkgray>", sdk.Location);
					Console.WriteLine ();
				}
			}
		}

		void ShowSdks ()
		{
			try {
				// Without --verbose the SDKs of all installations print as one flat list. With it,
				// each installation gets a header with its version and location, and its SDKs are
				// indented.
				if (!CommonOptions.Verbose) {
					ShowSdks (Application.AllSdks);
				} else {
					foreach (var app in Application.All) {
						CrayonConsole.WriteLine ("<darkmagenta>Xcode <darkyellow>{0}</darkyellow>: {1}</darkmagenta>", app.Version, app.Location);
						ShowSdks (app.Sdks, verbose: true);
						Console.WriteLine ();
					}
				}
			} catch (Exception ex) {
				// The message line comes first for a readable summary, and the full exception
				// follows with its stack trace.
				Console.Error.WriteLine ("Error parsing an Xcode installation: {0}", ex.Message);
				Console.Error.WriteLine (ex);
				throw new Tool.ExitException (1);
			}
		}

		void ShowFrameworks (string sdkId)
		{
			// The first matching SDK across all known installations wins. When none matches, the
			// searched installation paths are listed and the exit code is 1.
			var sdk = Application.GetFirstSdkInAnyApplication (sdkId);
			if (sdk == null) {
				Console.Error.WriteLine ("Unable to locate SDK '{0}' in any known Xcode installations:", sdkId);
				foreach (var app in Application.All)
				 	Console.Error.WriteLine ("  {0}", app.Location);
				throw new Tool.ExitException (1);
			}

			foreach (var framework in sdk.Frameworks)
				Console.WriteLine ("{0}\t{1}", framework.Name, framework.Location);
		}

		/// <summary>
		/// This uses the same lookup and error listing as ShowFrameworks, but prints only the SDK's
		/// location.
		/// </summary>
		void ShowSdkPath (string sdkId)
		{
			var sdk = Application.GetFirstSdkInAnyApplication (sdkId);
			if (sdk == null) {
				Console.Error.WriteLine ("Unable to locate SDK '{0}' in any known Xcode installations:", sdkId);
				foreach (var app in Application.All)
					Console.Error.WriteLine ("  {0}", app.Location);
				throw new Tool.ExitException (1);
			}

			Console.WriteLine (sdk.Location);
		}
	}
}
