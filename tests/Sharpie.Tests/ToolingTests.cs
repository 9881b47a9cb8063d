/*
 * Runs command-line tools from this assembly and checks their exit codes, their output and how
 * their options bind. RunTool redirects Console output and error to string writers, sets the main
 * program name and runs a ToolRunnerTool over this test assembly, then restores the console and
 * returns the code and both texts. ProbeTool stores the instance the runner creates in the static
 * Last, so a fact can read its bound options after the run. Parallel test runs are disabled
 * because the console writers and Last are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sharpie.Tooling;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Sharpie.Tests {
	public class ToolingTests {
		[Tool ("probe", "A tool to probe option binding", 3, false, false)]
		class ProbeTool : CommonTool {
			public class ProbeOptions : OptionSection {
				public ProbeOptions () : base ("Probe Options") { }

				[Option ('o', "output", "FILE", "Output")]
				public FilePath Output { get; set; }

				[Option ("scope", "DIR", "Repeatable")]
				public List<FilePath> Scopes { get; } = new List<FilePath> ();

				/// <summary>
				/// Binding -c invokes the action passed to the constructor; ProbeTool passes one
				/// that sets allRest.
				/// </summary>
				[Option ('c', "clang", "Rest goes to clang")]
				readonly Action rest;

				public ProbeOptions (Action rest) : this () { this.rest = rest; }
			}

			bool allRest;
			public List<string> Rest { get; } = new List<string> ();
			ProbeOptions Options { get; }
			public static ProbeTool Last;

			public ProbeTool ()
			{
				// The closure sets this instance's allRest, so -c changes how ProbeTool reads
				// every argument after it.
				Options = new ProbeOptions (() => allRest = true);
				Last = this;
			}

			/// <summary>
			/// Once allRest is set, each remaining argument is dequeued into Rest unparsed, and the
			/// return value says whether more remain; after -c, both "-DX=1" and "-help" land in
			/// Rest, so -help prints no help.
			/// </summary>
			protected override bool ProcessArgument ()
			{
				if (!allRest)
					return base.ProcessArgument ();
				Rest.Add (UnprocessedArguments.Dequeue ());
				return UnprocessedArguments.Count > 0;
			}

			protected override void Run ()
			{
				base.Run ();
				// With no positional input, the run fails with exit code 3; the "-v" case in the
				// error test relies on this.
				if (PositionalArguments.Count == 0)
					throw new ExitException (3, "no inputs");
			}

			public string Output => Options.Output;
			public IEnumerable<FilePath> Scopes => Options.Scopes;
		}

		[Tool ("hidden", "Hidden tool", 1, false, true)]
		class HiddenTool : Tool {
			protected override void Run () { }
		}

		static (int, string, string) RunTool (params string [] args)
		{
			var stdout = new StringWriter ();
			var stderr = new StringWriter ();
			var (oldOut, oldErr) = (Console.Out, Console.Error);
			Console.SetOut (stdout);
			Console.SetError (stderr);
			try {
				Tool.MainProgramName = "sharpie";
				var code = new ToolRunnerTool (typeof (ToolingTests).Assembly).Run (args, null);
				return (code, stdout.ToString (), stderr.ToString ());
			} finally {
				Console.SetOut (oldOut);
				Console.SetError (oldErr);
			}
		}

		[Fact]
		public void OptionsBindSingleDashLongNamesRepeatablesAndPassTheRestThrough ()
		{
			// Both "-output" and "-scope" work with a single dash, and "-scope a" and "--scope=b"
			// each append to Scopes. "in.h" is the positional input that keeps Run from throwing.
			var (code, _, _) = RunTool ("probe", "-output", "out.cs", "-scope", "a", "--scope=b", "in.h", "-c", "-DX=1", "-help");
			Assert.Equal (0, code);
			Assert.Equal ("out.cs", ProbeTool.Last.Output);
			Assert.Equal (new FilePath [] { "a", "b" }, ProbeTool.Last.Scopes);
			Assert.Equal (new [] { "-DX=1", "-help" }, ProbeTool.Last.Rest);
		}

		[Fact]
		public void ErrorsGiveTheirExitCodeMessageAndUsage ()
		{
			var (code, _, stderr) = RunTool ("probe", "-nosuch");
			Assert.Equal (1, code);
			Assert.Contains ("unknown option: -nosuch", stderr);
			Assert.Contains ("Usage: sharpie probe [OPTIONS]", stderr);

			(code, _, stderr) = RunTool ("probe", "-v");
			Assert.Equal (3, code);
			Assert.Contains ("no inputs", stderr);

			(code, _, stderr) = RunTool ("nosuch");
			Assert.Equal (1, code);
			Assert.Contains ("unknown tool 'nosuch'", stderr);
			Assert.Contains ("Usage: sharpie [OPTIONS] TOOL", stderr);
		}

		[Fact]
		public void HelpListsVisibleToolsAndToolHelpListsOptions ()
		{
			// With no arguments the runner exits 0 and lists the tools, leaving out the one whose
			// attribute marks it hidden.
			var (code, stdout, _) = RunTool ();
			Assert.Equal (0, code);
			Assert.Contains ("probe", stdout);
			Assert.DoesNotContain ("hidden", stdout);

			(code, stdout, _) = RunTool ("help", "probe");
			Assert.Equal (0, code);
			Assert.Contains ("-o, -output FILE", stdout);
			Assert.Contains ("Common Options:", stdout);
		}
	}
}
