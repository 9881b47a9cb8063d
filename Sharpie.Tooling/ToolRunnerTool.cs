/*
 * Dispatches the command line to tool classes. ToolRunnerTool collects the [Tool] classes of the
 * given assemblies, answers help and version requests, and runs the tool named by the first
 * argument through Execute, which maps ExitException to an exit code. ToolSubCommandRunnerTool
 * does the same one level down with the nested tool classes of a tool. FrontendAction lets running
 * code start another tool through the runner stored by the last Run call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Sharpie.Tooling {
	/// <summary>
	/// Finds the [Tool] classes of the tool assemblies and runs the one named by the first
	/// argument.
	/// </summary>
	public class ToolRunnerTool : Tool {
		internal static ToolRunnerTool Current { get; private set; }

		readonly List<Type> toolTypes;

		public ToolRunnerTool (IEnumerable<Assembly> toolAssemblies)
		{
			// Repeated assemblies are dropped. Tools nested in another Tool are left out because
			// they are that tool's sub-commands. The rest are sorted by HelpGroup, then by ordinal
			// name.
			toolTypes = toolAssemblies
				.Distinct ()
				.SelectMany (assembly => assembly.GetTypes ())
				.Where (type => !type.IsAbstract && typeof (Tool).IsAssignableFrom (type)
					&& type.GetCustomAttribute<ToolAttribute> () != null
					&& !(type.IsNested && typeof (Tool).IsAssignableFrom (type.DeclaringType)))
				.OrderBy (type => type.GetCustomAttribute<ToolAttribute> ().HelpGroup)
				.ThenBy (type => type.GetCustomAttribute<ToolAttribute> ().Name, StringComparer.Ordinal)
				.ToList ();
		}

		public ToolRunnerTool (Assembly toolAssembly)
			: this (new [] { toolAssembly })
		{
		}

		const string usage = "[OPTIONS] TOOL [TOOL_OPTIONS]";

		public override string UsageLine => usage;

		public virtual void WriteVersion (TextWriter writer)
		{
			writer.WriteLine (GetType ().Assembly.GetName ().Version);
		}

		protected override void Run ()
		{
			WriteHelp (Console.Out);
		}

		public override void WriteHelp (TextWriter writer)
		{
			writer.WriteLine ("Usage: {0} {1}", MainProgramName, UsageLine);
			writer.WriteLine ();
			writer.WriteLine ("Options:");
			writer.WriteLine ("  -h, -help          Show detailed help");
			writer.WriteLine ("  -v, -version       Show version information");
			writer.WriteLine ();
			writer.WriteLine ("Available Tools:");
			foreach (var attribute in toolTypes.Select (type => type.GetCustomAttribute<ToolAttribute> ()).Where (a => !a.HideFromHelp))
				writer.WriteLine ("  {0,-18} {1}", attribute.Name, attribute.Description);
		}

		internal static Tool CreateTool (Type type)
		{
			// nonPublic lets tool classes have a non-public parameterless constructor.
			return (Tool)Activator.CreateInstance (type, nonPublic: true);
		}

		/// <summary>
		/// Runs the tool named by args [0] with the remaining arguments and returns its exit code.
		/// onToolSelected is called with the tool before it runs.
		/// </summary>
		public int Run (string [] args, Action<Tool> onToolSelected)
		{
			// Set before anything else so FrontendAction can find this runner while a tool runs.
			Current = this;

			// No arguments, or a help flag in first position, prints the tool list and succeeds.
			if (args.Length == 0 || args [0] == "-h" || args [0] == "-help" || args [0] == "--help") {
				WriteHelp (Console.Out);
				return 0;
			}

			if (args [0] == "-v" || args [0] == "-version" || args [0] == "--version") {
				WriteVersion (Console.Out);
				return 0;
			}

			// "help TOOL" prints that tool's help without running it. "help" alone prints the
			// list. "help" followed by an unknown name fails with 1.
			var helpRequested = args [0] == "help";
			var toolName = helpRequested ? args.ElementAtOrDefault (1) : args [0];
			var toolType = FindTool (toolName);
			if (toolType == null) {
				if (helpRequested && toolName == null) {
					WriteHelp (Console.Out);
					return 0;
				}
				Console.Error.WriteLine ("error: unknown tool '{0}'", toolName);
				Console.Error.WriteLine ("Usage: {0} {1}", MainProgramName, usage);
				return 1;
			}

			var tool = CreateTool (toolType);
			if (helpRequested) {
				tool.WriteHelp (Console.Out);
				return 0;
			}

			onToolSelected?.Invoke (tool);
			// The tool's name is dropped and the rest goes to the tool.
			return Execute (tool, args.Skip (1));
		}

		/// <summary>
		/// Runs the tool, turning an ExitException into its exit code after printing its message
		/// and, for a failure, the usage line or the help.
		/// </summary>
		internal static int Execute (Tool tool, IEnumerable<string> args)
		{
			try {
				tool.Invoke (args);
				return 0;
			} catch (ExitException e) {
				// Exceptions that carry only an exit code print no error line.
				if (e.Message != null)
					CrayonConsole.Error.WriteLine ("<darkred>error:</darkred> {0}", e.Message);
				// Full help takes priority. The usage line is printed only for nonzero codes that
				// ask for it.
				if (e.WriteHelp)
					tool.WriteHelp (Console.Out);
				else if (e.ShowUsageLine && e.ExitCode != 0)
					Console.Error.WriteLine ("Usage: {0} {1}", MainProgramName, tool.UsageLine);
				return e.ExitCode;
			}
		}

		internal Type FindTool (string name)
		{
			// Names are compared exactly and case-sensitively; a null name matches nothing.
			return toolTypes.FirstOrDefault (type => type.GetCustomAttribute<ToolAttribute> ().Name == name);
		}
	}

	/// <summary>
	/// Runs the sub-command named by its first positional argument: a nested [Tool] class of
	/// TSelf, whose ParentTool is this tool.
	/// </summary>
	public class ToolSubCommandRunnerTool<TSelf> : CommonTool where TSelf : ToolSubCommandRunnerTool<TSelf> {
		/// <summary>
		/// Only classes nested directly in TSelf are sub-commands, ordered by HelpGroup.
		/// </summary>
		static IEnumerable<Type> SubCommands =>
			typeof (TSelf).GetNestedTypes (BindingFlags.Public | BindingFlags.NonPublic)
				.Where (type => !type.IsAbstract && typeof (Tool).IsAssignableFrom (type) && type.GetCustomAttribute<ToolAttribute> () != null)
				.OrderBy (type => type.GetCustomAttribute<ToolAttribute> ().HelpGroup);

		public override string UsageLine => ToolName + " [OPTIONS] COMMAND [COMMAND_OPTIONS]";

		protected override void Run ()
		{
			// The first remaining positional argument names the command. The rest go to that
			// command.
			var name = PositionalArguments.DequeueOrDefault ();
			// When no command name is given, ShowHelp is set before the base Run is called.
			if (name == null)
				CommonOptions.ShowHelp = true;
			base.Run ();

			var type = SubCommands.FirstOrDefault (t => t.GetCustomAttribute<ToolAttribute> ().Name == name);
			if (type == null)
				throw new ExitException ("unknown {0} command: {1}", ToolName, name);

			var command = ToolRunnerTool.CreateTool (type);
			command.ParentTool = this;
			// Runs the command with the remaining positional arguments through the same Execute
			// mapping, so its own errors are printed there.
			var exitCode = ToolRunnerTool.Execute (command, PositionalArguments.ToArray ());
			// A failing command's code is passed up with no second usage line.
			if (exitCode != 0)
				throw new ExitException (exitCode, false);
		}

		public override void WriteHelp (TextWriter writer)
		{
			base.WriteHelp (writer);
			writer.WriteLine ();
			writer.WriteLine ("Commands:");
			foreach (var attribute in SubCommands.Select (type => type.GetCustomAttribute<ToolAttribute> ()))
				writer.WriteLine ("  {0,-18} {1}", attribute.Name, attribute.Description);
		}
	}

	/// <summary>
	/// Runs another tool in-process.
	/// </summary>
	public static class FrontendAction {
		public static int Run (string toolName, string [] args)
		{
			// Current is null until a runner's Run has been called, and then the lookup fails with
			// InvalidOperationException.
			var runner = ToolRunnerTool.Current;
			var type = runner?.FindTool (toolName);
			if (type == null)
				throw new InvalidOperationException ("unknown tool: " + toolName);

			return ToolRunnerTool.Execute (ToolRunnerTool.CreateTool (type), args);
		}
	}
}
