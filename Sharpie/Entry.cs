/*
 * Starts the sharpie program in one of two ways. It either runs an assembly named as the first
 * argument through that assembly's own entry point, or builds a tool runner from the Sharpie.*.dll
 * files beside the executable plus the executable itself. While a tool runs, a built-in tool that
 * enables the auto-updater starts a background release check, and the two static fields carry its
 * result back to Main. After the run, Main reports that result, and it waits for the check only if
 * the check is still pending.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using Clang.Ast;

using Sharpie.Bind;
using Sharpie.Bind.Attributes;
using Sharpie.Tooling;

using ICSharpCode.NRefactory.CSharp;

namespace Sharpie {
	static class Entry {

		static int Main (string[] args)
		{
			Tool.MainProgramName = "sharpie";

			int exitCode;
			IEnumerable<Assembly> assemblies = null;
			SharpieToolRunnerTool runner;
			bool handledUpdateVersionNeeded = false;

			if (args.Length != 0) {
				var asmPath = new FilePath (args [0]);
				// Only an existing file with an .exe or .dll extension is treated as an external
				// assembly; any other first argument is left for the tool runner.
				if (asmPath.FileExists && (asmPath.Extension == ".exe" || asmPath.Extension == ".dll")) {
					try {
						assemblies = new [] { Assembly.LoadFrom (asmPath) };
					} catch {
						Console.Error.WriteLine ("error: unable to load assembly: {0}", asmPath);
						return 1;
					}

					// looks like a path to an assembly; attempt to run it as an external tool
					try {
						// The assembly path is dropped, so the external entry point receives only
						// the remaining arguments. If that entry point has an unsupported
						// signature, Main falls through with assemblies holding just this assembly
						// and the shortened arguments.
						args = args.Skip (1).ToArray ();
						if (RunExternalAssembly (assemblies.First(), args, out exitCode))
							return exitCode;
					} catch (TargetInvocationException ex) {
						// Reflection wraps exceptions thrown by the invoked entry point, so the
						// inner exception is rethrown to surface the real failure.
						throw ex.InnerException;
					}
				}
			}

			if (assemblies == null) {
				var entryAssembly = Assembly.GetEntryAssembly ();
				var entryAssemblyDir = new FilePath (entryAssembly.Location);
				entryAssemblyDir = entryAssemblyDir.ParentDirectory;

				assemblies = entryAssemblyDir
					.EnumerateFiles ("Sharpie.*.dll")
					.Select (asmPath => Assembly.LoadFrom (asmPath))
					.Append (entryAssembly);
			}

			runner = new SharpieToolRunnerTool (assemblies);

			// Look for an update as we run.
			exitCode = runner.Run (args, tool => {
				if (tool is BuiltinTool builtinTool && builtinTool.EnableAutoUpdater) {
					updateWait = new ManualResetEvent (false);

					UpdateTool.CheckForUpdateAsync ().ContinueWith (task => {
						// A failed check finds no update, and Set is still reached.
						if (!task.IsFaulted)
							updateRelease = task.Result;
						updateWait.Set ();
					});
				}
			});

			// updateWait exists only when an auto-updating tool ran. WaitOne(0) tests without
			// blocking whether the check already finished; only an unfinished check makes Main
			// announce it and block until it completes.
			if (updateWait != null) {
				handledUpdateVersionNeeded = updateWait.WaitOne (0);
				if (updateRelease == null && !handledUpdateVersionNeeded) {
					CrayonConsole.WriteLine ("\n<darkyellow>Checking for update...</darkyellow>");
					updateWait.WaitOne ();
					if (updateRelease == null)
						CrayonConsole.WriteLine ("\n    No updates available.\n");
				}
				if (updateRelease != null) {
					// A check that finished during the run gets a Notice header, because no
					// Checking line was printed before it.
					if (handledUpdateVersionNeeded)
						CrayonConsole.WriteLine ("\n<darkyellow>Notice:</darkyellow>");

					CrayonConsole.WriteLine ();
					CrayonConsole.WriteLine ("    Update available: <darkgreen>{0}</darkgreen>", updateRelease.Version);
					CrayonConsole.WriteLine ("    Run <darkblue>sharpie update</darkblue> to download and install.");
					CrayonConsole.WriteLine ();
				}
			}

			return exitCode;
		}

		/// <summary>
		/// Set by the continuation on the update task and read by Main after the run.
		/// </summary>
		static ManualResetEvent updateWait;
		static UpdateTool.Release updateRelease;

		/// <summary>
		/// Supports only a parameterless entry point or one that takes string[]; for any other
		/// signature it returns false without invoking. A non-void result is converted to int as
		/// the exit code, and a void one counts as 0.
		/// </summary>
		static bool RunExternalAssembly (Assembly assembly, string[] args, out int exitCode)
		{
			exitCode = -1;

			var main = assembly.EntryPoint;
			if (main == null) return false;

			object result;
			var parameters = main.GetParameters ();
			if (parameters == null || parameters.Length == 0)
				result = main.Invoke (null, null);
			else if (parameters.Length == 1 && parameters [0].ParameterType == typeof (string []))
				result = main.Invoke (null, new[] { args });
			else return false;

			if (main.ReturnType != typeof (void))
				exitCode = (int)Convert.ChangeType (result, typeof (int));
			else
				exitCode = 0;

			return true;
		}

		class SharpieToolRunnerTool : ToolRunnerTool {
			public SharpieToolRunnerTool (IEnumerable<Assembly> toolAssemblies)
				: base (toolAssemblies) { }

			public SharpieToolRunnerTool (Assembly toolAssembly)
				: base (toolAssembly) { }

			public override string UsageLine {
				get {
					return string.Concat (base.UsageLine, @"

Copyright 2013-2016 Example Ltd. All rights reserved.
Copyright 2016-2017 Sample Group. All rights reserved.

Documentation:
  ", DocsTool.DocsUri);
				}
			}

			public override void WriteVersion (TextWriter writer)
			{
				writer.WriteLine ("3.5.76-d88315db");
			}
		}
	}
}
