/*
 * Runs the bind command: after the inherited parse yields a translation unit, it configures a
 * binding frontend from the command-line options, binds the declarations and writes each non-empty
 * document either to files under an output directory or to standard output. Status text goes
 * through Quiet-aware helpers to the error stream, while the optional Binding Analysis of Verify
 * hints goes to standard output. Run wraps the whole parse-and-bind pass so that any failure still
 * ends with a Done line and an exit code, and CoreRun turns a pass that wrote no documents into
 * exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Clang.Ast;

using Sharpie.Bind;
using Sharpie.Bind.Attributes;
using Sharpie.Tooling;

using ICSharpCode.NRefactory.CSharp;

namespace Sharpie {
	[Tool ("bind", "Create a Xamarin C# binding to Objective-C APIs", 105, false, false)]
	public class BindTool : ParseTool {
		/// <summary>
		/// Options specific to bind, grouped under their own heading; HandleTranslationUnit reads
		/// all of them.
		/// </summary>
		public sealed class BindOptionSection : OptionSection {
			public BindOptionSection()
				: base ("Bind Options") { }

			/// <summary>
			/// With splitting this is the directory that holds each prefixed document; without
			/// splitting it names the single output file. Leaving it unset, or giving "-", together
			/// with nosplit sends the binding to standard output instead.
			/// </summary>
			[Option ('o', "output", "DIR", "Output directory for generated binding files")]
			public FilePath OutputDir { get; set; }

			[Option ('p', "prefix", "NAME", "File name prefix for all generated binding files")]
			public string FileNamePrefix { get; set; }

			[Option ('n', "namespace", "NAMESPACE", "Namespace under which to generate the binding")]
			public string Namespace { get; set; }

			[Option ("quiet", "Suppress fluffy status messages")]
			public bool Quiet { get; set; }

			[Option ("nosplit", "Do not split the resulting AST into API and structs/enums files")]
			public bool NoSplit { get; set; }

			/// <summary>
			/// Each entry must be a name with a + or - prefix, for example "+Foo" includes massager
			/// Foo and "-Foo" excludes it; HandleTranslationUnit stops the tool on anything else.
			/// </summary>
			[Option ("massage", "NAME", "Register (+ prefix) or exclude (- prefix) a massager by name")]
			public List<string> Massagers { get; } = new List<string> ();
		}

		public BindOptionSection BindOptions { get; } = new BindOptionSection ();

		protected override bool LoadTranslationUnit {
			get { return true; }
		}

		/// <summary>
		/// Returns false only for the output option that belongs to ParseOptions, whose long name
		/// is the same as BindOptions.OutputDir; every other option passes.
		/// </summary>
		protected override bool FilterOption (ReflectionBoundOption option)
		{
			return option.Parent != ParseOptions || option.LongName != "output";
		}

		/// <summary>
		/// Quiet silences the base class's status messages as well, not only the helpers below.
		/// </summary>
		protected override void WriteStatusMessage (ToolStatus status)
		{
			if (!BindOptions.Quiet)
				ForceWriteStatusMessage (status);
		}

		/// <summary>
		/// These helpers write to the error stream, which keeps status text off standard output,
		/// where an unsplit binding may be written.
		/// </summary>
		void StatusWrite (string messageFormat, params object[] messageFormatArgs)
		{
			if (!BindOptions.Quiet)
				CrayonConsole.Error.Write (messageFormat, messageFormatArgs);
		}

		void StatusWriteLine (string messageFormat, params object[] messageFormatArgs)
		{
			if (!BindOptions.Quiet)
				CrayonConsole.Error.WriteLine (messageFormat, messageFormatArgs);
		}

		void StatusWriteLine ()
		{
			if (!BindOptions.Quiet)
				CrayonConsole.Error.WriteLine ();
		}

		/// <summary>
		/// With no arguments, help is shown instead of a bind. An ExitException keeps its own code,
		/// any other exception is printed and becomes code 1, and in both cases the Done line is
		/// printed before the exit exception is rethrown.
		/// </summary>
		protected override void Run ()
		{
			if (ArgumentCount == 0) {
				CommonOptions.ShowHelp = true;
			}

			WriteHelpIfRequested ();

			Tool.ExitException exitException = null;
			try {
				CoreRun ();
			} catch (Tool.ExitException ex) {
				exitException = ex;
			} catch (Exception ex) {
				Console.Error.WriteLine (ex);
				exitException = new Tool.ExitException (1);
			}

			StatusWriteLine ();
			if (exitException == null) {
				StatusWriteLine ("<darkgreen>Done.</darkgreen>");
			} else {
				StatusWriteLine ("<darkred>Done. Exiting with error code {0}.</darkred>", exitException.ExitCode);
				throw exitException;
			}
		}

		/// <summary>
		/// docsWritten is only incremented in HandleTranslationUnit, so zero after the parse means
		/// no bindable document was written.
		/// </summary>
		void CoreRun ()
		{
			base.Run ();

			if (docsWritten == 0) {
				StatusWriteLine ("  <darkred>no types were parsed that could be bound</darkred>");
				throw new Tool.ExitException (1);
			}
		}

		protected override void HandleTranslationUnit (TranslationUnitDecl decl)
		{
			StatusWriteLine ("\n<darkmagenta>Binding...</darkmagenta>");

			var binder = new Bind.BindingFrontend {
				Namespace = BindOptions.Namespace,
				SplitDocuments = !BindOptions.NoSplit
			};

			// Only the iphoneos and iphonesimulator platforms select the Device target; any other
			// platform, or no SDK at all, yields OSX.
			var platform = ParseOptions.TargetSdk?.Platform?.Identifier;
			var isDevice = platform == "iphoneos" || platform == "iphonesimulator";
			binder.BindingTarget = isDevice ? BindingTarget.Device : BindingTarget.OSX;

			foreach (var massager in BindOptions.Massagers) {
				// The name is trimmed first, so " +Foo " is accepted; a bare "+" or "-" is shorter
				// than two characters and stops the tool.
				var massagerName = massager.Trim ();

				if (massagerName?.Length < 2)
					throw new Tool.ExitException ("a massager name must be specified for the -massage option");

				var massagerChar = massagerName [0];
				var massagerAction = default (MassagerAction);
				switch (massagerChar) {
				case '+':
					massagerAction = MassagerAction.Include;
					break;
				case '-':
					massagerAction = MassagerAction.Exclude;
					break;
				default:
					throw new Tool.ExitException ("a massager name must start with '+' (register) or '-' (exclude)");
				}

				// The leading sign is stripped, so "-Foo" adds an Exclude action for Foo.
				binder.MassagerActions.Add (new Bind.Massager (massagerName.Substring (1), massagerAction));
			}

			// A relative OutputDir is resolved against the current directory; an absolute one
			// takes over in Path.Combine.
			var outputDir = BindOptions.OutputDir.IsNull ?
				Environment.CurrentDirectory
				: Path.Combine (Environment.CurrentDirectory, BindOptions.OutputDir);

			foreach (var document in binder.Bind (decl).AllDocuments) {
				// Empty documents are neither written nor counted, so a pass that produces only
				// empty documents fails in CoreRun.
				if (document.Members.Count == 0) continue;

				var documentPath = (FilePath)outputDir;
				// Without splitting, documentPath stays the OutputDir path itself and is used as a
				// file name.
				if (!BindOptions.NoSplit)
					documentPath = documentPath.Combine (BindOptions.FileNamePrefix + document.FileName);

				// Creates the target's parent directory, so nested output paths need not exist
				// beforehand.
				Directory.CreateDirectory (Path.GetDirectoryName (documentPath));

				// The && binds tighter than the ||: a file is opened whenever splitting is on, or
				// when OutputDir is set to anything other than "-"; otherwise the binding goes to
				// standard output. For example, an OutputDir of Api.cs with NoSplit writes one
				// file, while NoSplit alone prints to the console.
				var writer = !BindOptions.OutputDir.IsNull && BindOptions.OutputDir != "-" || !BindOptions.NoSplit ?
					new StreamWriter (documentPath) : Console.Out;
				if (writer != Console.Out) {
					StatusWrite ("  <darkmagenta>[write]</darkmagenta>");
					StatusWriteLine (" {0}", document.FileName);
				}

				// Only a writer opened here is disposed; Console.Out stays open for the analysis.
				binder.Write (document, writer);
				if (writer != Console.Out)
					writer.Dispose ();

				docsWritten++;
			}

			// This section is printed to standard output, not the status stream, and is skipped
			// entirely when Quiet is set or no Verify hints were collected.
			if (!BindOptions.Quiet && binder.Verifies.Count > 0) {
				CrayonConsole.WriteLine ();
				CrayonConsole.WriteLine ("<darkyellow>Binding Analysis:</darkyellow>");

				// Keeps a four-column margin from the console width, falling back to 70 when the
				// width is not positive; text wraps two columns narrower to leave room for the
				// two-space indent. On an 80-column console, lines wrap at 74 characters and print
				// 76 wide.
				var columnWidth = Console.BufferWidth - 4;
				if (columnWidth <= 0) columnWidth = 70;

				foreach (var line in StringCoda.WrappedLines ("Automated binding is complete, but there are a few APIs which have been flagged with [Verify] attributes. While the entire binding should be audited for best API design practices, look more closely at APIs with the following Verify attribute hints:", columnWidth - 2, columnWidth - 2))
					Console.WriteLine ("  " + line);

				// Each collected Verify entry is printed as a hint from its key and value.
				foreach (var verify in binder.Verifies) {
					Console.WriteLine ();
					VerifyDocsTool.PrintVerifyHint (verify.Key, verify.Value, "  ", columnWidth);
				}

				Console.WriteLine ();
				foreach (var line in StringCoda.WrappedLines ("Once you have verified a Verify attribute, you should remove it from the binding source code. The presence of Verify attributes intentionally cause build failures.\n\nFor more information about the Verify attribute hints above, consult the Objective Sharpie documentation by running 'sharpie docs' or visiting the following URL:", columnWidth - 2, columnWidth - 2))
					Console.WriteLine ("  " + line);
				Console.WriteLine ();
				CrayonConsole.WriteLine ("    <darkcyan>{0}</darkcyan>", DocsTool.DocsUri);
			}
		}

		/// <summary>
		/// The number of non-empty documents written, checked by CoreRun after the parse.
		/// </summary>
		int docsWritten = 0;

		public override void WriteHelp (TextWriter writer)
		{
			base.WriteHelp (writer);

			// The Replace strips the four tabs of source indentation from every line of the
			// verbatim example text.
			writer.WriteLine (@"
				Example:

				  AsyncDisplayKit - many third party libraries must be built before
				  they can be bound. Often this just requires running `xcodebuild'
				  against the project. You will then need to look through the command
				  line output to discern which arguments you will need to pass to
				  `sharpie bind' via its clang argument redirection argument (`-c').
				  Typically this means figuring out which -I (include) paths you need.

				    git clone https://github.com/facebook/AsyncDisplayKit

				    cd AsyncDisplayKit

				    xcodebuild

				    sharpie bind \
				      -o AsyncDisplayKit \
				      -sdk iphoneos8.1 \
				      -scope . \
				      AsyncDisplayKit/AsyncDisplayKit.h \
				      -c \
				        -Ibuild/Release-iphoneos/include
				".Replace ("\t\t\t\t", string.Empty));
		}
	}
}
