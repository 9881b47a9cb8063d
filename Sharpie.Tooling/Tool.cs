/*
 * Base for command-line tools. Invoke binds arguments to options found by reflection on the tool's
 * OptionSection properties, queues the rest as positional arguments, calls Run, and then deletes
 * temporary files created during the run. Conditions that end a tool are raised as ExitException,
 * whose code, message and usage or help flags the caller turns into output. Status messages are
 * kept on a stack, so logged lines inherit the code of the innermost pushed status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Sharpie.Tooling {
	public abstract class Tool {
		public static string MainProgramName { get; set; }

		public class ExitException : Exception {
			public int ExitCode { get; }

			/// <summary>
			/// Whether the usage line is printed after the message of a failing exit.
			/// </summary>
			public bool ShowUsageLine { get; }

			public bool WriteHelp { get; set; }

			readonly string message;

			/// <summary>
			/// Null for exceptions built from an exit code alone, so Execute prints no error line
			/// for them.
			/// </summary>
			public override string Message => message;

			public ExitException (int exitCode)
				: this (exitCode, true)
			{
			}

			public ExitException (int exitCode, bool showUsageLine)
			{
				ExitCode = exitCode;
				ShowUsageLine = showUsageLine;
			}

			/// <summary>
			/// This message is not passed to string.Format, so braces in it are kept.
			/// </summary>
			public ExitException (string message)
				: this (1, true)
			{
				this.message = message;
			}

			public ExitException (string format, params object [] args)
				: this (1, format, args)
			{
			}

			public ExitException (int exitCode, string format, params object [] args)
				: this (exitCode, true)
			{
				message = Format (format, args);
			}
		}

		static string Format (string format, object [] args)
		{
			// With no args the format is not passed to string.Format, so literal braces survive.
			return args == null || args.Length == 0 ? format : string.Format (format, args);
		}

		/// <summary>
		/// Null for a class without [Tool]. Callers here use ?. on it.
		/// </summary>
		internal ToolAttribute Attribute => GetType ().GetCustomAttribute<ToolAttribute> ();

		public Tool ParentTool { get; internal set; }

		public virtual string ToolName => Attribute?.Name;

		public virtual string UsageLine => ToolName + " [OPTIONS]";

		protected Queue<string> PositionalArguments { get; } = new Queue<string> ();

		protected Queue<string> UnprocessedArguments { get; private set; } = new Queue<string> ();

		protected int ArgumentCount { get; private set; }

		readonly Stack<ToolStatus> statusStack = new Stack<ToolStatus> ();
		readonly List<FilePath> temporaryFiles = new List<FilePath> ();
		List<ReflectionBoundOption> options;

		protected abstract void Run ();

		/// <summary>
		/// Binds the arguments to the tool's options and positional arguments, then runs it.
		/// </summary>
		internal void Invoke (IEnumerable<string> args)
		{
			// Replaces any earlier queue, so each Invoke starts from its own arguments.
			UnprocessedArguments = new Queue<string> (args);
			// Records the count before parsing consumes the queue.
			ArgumentCount = UnprocessedArguments.Count;
			try {
				// Stops early when ProcessArgument returns false. Everything left is then queued
				// as positional arguments verbatim, even arguments that start with '-'.
				while (UnprocessedArguments.Count > 0 && ProcessArgument ()) {
				}
				while (UnprocessedArguments.Count > 0)
					PositionalArguments.Enqueue (UnprocessedArguments.Dequeue ());

				Run ();
			} finally {
				// Runs in finally, so registered temporary files are deleted even when parsing or
				// Run throws.
				foreach (var file in temporaryFiles)
					File.Delete (file);
			}
		}

		/// <summary>
		/// Every OptionSection held by a property of the tool, declared on it or inherited, at
		/// any accessibility.
		/// </summary>
		internal IEnumerable<OptionSection> OptionSections {
			get {
				var sections = new List<OptionSection> ();
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				// Walks up to object, so section properties declared on any base class are found
				// too.
				for (var type = GetType (); type != typeof (object); type = type.BaseType) {
					foreach (var property in type.GetProperties (flags)) {
						if (typeof (OptionSection).IsAssignableFrom (property.PropertyType) && property.GetIndexParameters ().Length == 0) {
							var section = (OptionSection)property.GetValue (this);
							// A section reachable through two properties is listed once.
							if (section != null && !sections.Contains (section))
								sections.Add (section);
						}
					}
				}
				// Sections were gathered most-derived first. Reversing puts base-class sections
				// first in option lookup and help.
				sections.Reverse ();
				return sections;
			}
		}

		internal List<ReflectionBoundOption> Options {
			get {
				// Built once and cached for the life of the tool instance.
				if (options != null)
					return options;

				options = OptionSections.SelectMany (section => section.GetOptions ()).Where (FilterOption).ToList ();
				foreach (var option in options) {
					// Each option also matches itself, so a count above 1 means a clash. For
					// example, two options with short name 'v' throw here, but '\0' short names
					// never clash.
					if (options.Count (o => o.LongName == option.LongName || (option.ShortName != '\0' && o.ShortName == option.ShortName)) > 1)
						throw new InvalidOperationException ($"duplicate option '{option.LongName}' in tool '{ToolName}'");
				}
				return options;
			}
		}

		protected virtual bool FilterOption (ReflectionBoundOption option)
		{
			return true;
		}

		/// <summary>
		/// Processes the next argument: an option (with its value) or a positional argument.
		/// Returns false when the remaining arguments are not to be processed as options.
		/// </summary>
		protected virtual bool ProcessArgument ()
		{
			var arg = UnprocessedArguments.Dequeue ();
			// A lone "-" or any argument not starting with '-' is positional.
			if (arg.Length < 2 || arg [0] != '-')
				return ProcessPositionalArgument (arg);

			// All leading dashes are removed, so "-out" and "--out" name the same option.
			var name = arg.TrimStart ('-');
			string value = null;
			var equals = name.IndexOf ('=');
			// "--out=dir" splits into name "out" and value "dir". The '=' must not be the first
			// character, so "-=x" keeps "=x" as the name.
			if (equals > 0) {
				value = name.Substring (equals + 1);
				name = name.Substring (0, equals);
			}

			// Long names are matched first. A one-character name then falls back to short names.
			var option = Options.FirstOrDefault (o => o.LongName == name)
				?? Options.FirstOrDefault (o => name.Length == 1 && o.ShortName == name [0]);
			if (option == null)
				throw new ExitException ("unknown option: {0}", arg);

			// A value-taking option without "=value" consumes the next argument, even one that
			// starts with '-'.
			if (option.TakesValue && value == null) {
				if (UnprocessedArguments.Count == 0)
					throw new ExitException ("option {0} requires a value ({1})", arg, option.ArgumentName);
				value = UnprocessedArguments.Dequeue ();
			}

			option.Apply (value);
			return true;
		}

		protected virtual bool ProcessPositionalArgument (string arg)
		{
			PositionalArguments.Enqueue (arg);
			// Returns false only when the tool's attribute sets StopAtFirstArgument, which ends
			// option parsing.
			return Attribute?.StopAtFirstArgument != true;
		}

		protected virtual void WriteStatusMessage (ToolStatus status)
		{
			Console.Error.WriteLine (status.Message);
		}

		protected void PushStatus (ToolStatusKind kind, int statusCode, string format, params object [] args)
		{
			var status = new ToolStatus (kind, statusCode, Format (format, args));
			statusStack.Push (status);
			WriteStatusMessage (status);
		}

		protected void PushStatus (ToolStatusKind kind, string format, params object [] args)
		{
			PushStatus (kind, 0, format, args);
		}

		protected void PopStatus ()
		{
			statusStack.Pop ();
		}

		protected void LogStatus (ToolStatusKind kind, string format, params object [] args)
		{
			// Writes a message without pushing it, so the stack depth is unchanged.
			WriteStatusMessage (new ToolStatus (kind, statusStack.Count > 0 ? statusStack.Peek ().StatusCode : 0, Format (format, args)));
		}

		/// <summary>
		/// Creates a new empty file in directory, deleted when the tool has run.
		/// </summary>
		protected TemporaryFile CreateTemporaryFile (FilePath directory, string extension)
		{
			directory.CreateDirectory ();
			// Uses a random name, and the leading dot of the extension is trimmed, so "txt" and
			// ".txt" give the same suffix. The directory is created first.
			var file = new TemporaryFile (directory.Combine (Path.GetRandomFileName () + "." + extension.TrimStart ('.')));
			// Registered before returning so Invoke's cleanup deletes it.
			temporaryFiles.Add (file.FileName);
			return file;
		}

		public virtual void WriteHelp (TextWriter writer)
		{
			writer.WriteLine ("Usage: {0} {1}", MainProgramName, UsageLine);
			if (Attribute != null) {
				writer.WriteLine ();
				foreach (var line in StringCoda.WrappedLines (Attribute.Description, 78, 78))
					writer.WriteLine (line);
			}

			foreach (var section in OptionSections) {
				var sectionOptions = section.GetOptions ().Where (FilterOption).ToList ();
				if (sectionOptions.Count == 0)
					continue;

				writer.WriteLine ();
				writer.WriteLine ("{0}:", section.Title);
				foreach (var option in sectionOptions) {
					// Builds for example "-o, -output DIR". Without a short name, four spaces keep
					// the long names aligned.
					var names = (option.ShortName == '\0' ? "    " : "-" + option.ShortName + ", ") + "-" + option.LongName;
					if (option.ArgumentName != null)
						names += " " + option.ArgumentName;
					var lines = StringCoda.WrappedLines (option.Description, 50, 50).ToList ();
					// Names are padded to 26 columns. Continuation lines of a wrapped description
					// are indented to the same column.
					writer.WriteLine ("  {0,-26} {1}", names, lines.FirstOrDefault ());
					foreach (var line in lines.Skip (1))
						writer.WriteLine ("  {0,-26} {1}", string.Empty, line);
				}
			}
		}

		protected void WriteHelpIfRequested ()
		{
			// Applies only to a CommonTool whose ShowHelp is set.
			if ((this as CommonTool)?.CommonOptions.ShowHelp == true) {
				WriteHelp (Console.Out);
				// Exit code 0 with no usage line, so Execute prints nothing further.
				throw new ExitException (0, false);
			}
		}
	}

	/// <summary>
	/// FileMode.CreateNew makes construction fail if the file already exists.
	/// </summary>
	public sealed class TemporaryFile : FileStream {
		public FilePath FileName => Name;

		internal TemporaryFile (FilePath path)
			: base (path, FileMode.CreateNew)
		{
		}
	}
}
