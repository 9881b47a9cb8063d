/*
 * Wraps the CocoaPods `pod` command-line tool. Most methods build an argument list and hand it to
 * ProcessRunner, along with a handler that reads stdout. List parses `pod list` output into
 * name/version pairs. CanonicalizeSelectionQuery groups requested "Name/Subspec" strings by pod,
 * and Query joins the two, yielding matched selections first and unmatched ones last. Prepare
 * instead runs a podspec's prepare command through bash.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json;

namespace Sharpie.CocoaPods
{
	public static class Pod
	{
		const string podExecutablePath = @"pod";

		public static void Run(ProcessArguments arguments, Action<StreamReader, StreamReader> readHandler, bool redirectStandardOutput = true, bool redirectStandardError = true) =>
			ProcessRunner.Run(podExecutablePath, arguments, readHandler, redirectStandardOutput, redirectStandardError);

		public static T Run<T>(ProcessArguments arguments, Func<StreamReader, StreamReader, T> readHandler, bool redirectStandardOutput = true, bool redirectStandardError = true) =>
			ProcessRunner.Run(podExecutablePath, arguments, readHandler, redirectStandardOutput, redirectStandardError);
		
		public static string Version
		{
			get
			{
				string version;
				try
				{
					// Only the first stdout line is used, trimmed; the null-conditionals turn a
					// missing reader or empty output into null.
					version = ProcessRunner.Run(podExecutablePath, new ProcessArguments { "--version" }, (stdout, stderr) => stdout?.ReadLine()?.Trim());
				}
				catch (Win32Exception)
				{
					// A Win32Exception here means `pod` could not be started, so callers get null
					// rather than an exception.
					version = null;
				}
				return version;
			}
		}

		public static void Prepare(Podspec spec, FilePath prepareDirectory = default(FilePath))
		{
			// A podspec without a prepare command needs no work.
			if (string.IsNullOrWhiteSpace(spec.PrepareCommand))
				return;

			// Defaults to the folder holding the podspec file; if that is also null, the next
			// check throws.
			if (prepareDirectory.IsNull)
				prepareDirectory = spec.FileName.ParentDirectory;
			if (prepareDirectory.IsNull)
				throw new Exception($"unspecified prepare directory for podspec");
			if (!prepareDirectory.DirectoryExists)
				throw new Exception($"specified prepare directory for podspec does not exist: {prepareDirectory}");

			// Prepending "set -e" makes bash stop at the first failing command, which surfaces as
			// the nonzero exit code checked below. UseShellExecute must be false for
			// EnvironmentVariables to apply.
			var outputStartInfo = new ProcessStartInfo
			{
				FileName = "/bin/bash",
				Arguments = new ProcessArguments { "-c", $"\nset -e\n{spec.PrepareCommand}"}.ToString(),
				UseShellExecute = false,
				WorkingDirectory = prepareDirectory
			};
			//remove the CDPATH system var to make cd commands run consistently
			outputStartInfo.EnvironmentVariables.Remove("CDPATH");
			using var process = Process.Start(outputStartInfo);
			// Output is not redirected, so the child writes straight to this console and waiting
			// cannot block on unread pipes.
			process.WaitForExit();
			if (process.ExitCode != 0)
				throw new Exception("`prepare_command` as specified in the podspec " +
					$"failed to execute successfully: {spec.FileName}");
		}

		public static void Setup()
		{
			var appDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			// Adds the master spec repository only when the .cocoapods folder in the home
			// directory is absent; `pod setup` runs on every call.
			if (!Directory.Exists(Path.Combine(appDir, ".cocoapods")))
				ProcessRunner.Run(podExecutablePath, new ProcessArguments
				{
					"repo", "add", "master",
					"https://github.com/CocoaPods/Specs.git"
				});

			ProcessRunner.Run(podExecutablePath, new ProcessArguments { "setup" });
		}

		public static IEnumerable<PodIdentifier> List(bool update = true)
		{
			var arguments = new ProcessArguments { "list" };
			if (update)
				arguments.Add("--update");
			return ProcessRunner.Run(podExecutablePath, arguments, (stdout, stderr) =>
				{
					var identifiers = new List<PodIdentifier>();
					string line;
					// Each line is split on spaces, and a line with at least two tokens becomes an
					// identifier; "Foo 1.2.0" gives Name "Foo" and Version "1.2.0". Blank or
					// single-token lines are skipped, and extra tokens are ignored.
					while ((line = stdout.ReadLine()) != null)
					{
						var parts = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
						if (parts.Length >= 2)
							identifiers.Add(new PodIdentifier { Name = parts[0], Version = parts[1] });
					}
					return identifiers;
				});
		}

		/// <summary>
		/// Parses the tool's stdout for `ipc podfile` with the YAML deserializer in Podfile.
		/// </summary>
		public static Podfile PodfileToYaml(FilePath podfilePath) =>
			ProcessRunner.Run(podExecutablePath, new ProcessArguments { "ipc", "podfile", podfilePath }, (stdout, stderr) =>
				Podfile.Deserialize(stdout));

		/// <summary>
		/// Merges names into one selection per pod, case-insensitively, keeping the first spelling
		/// seen. Splitting stops at two parts, so "Foo/Core", "foo/core", "Foo/UI/Extra" and "Bar"
		/// give Foo with subspecs [Core, UI/Extra] and Bar with none. Blank names are skipped.
		/// </summary>
		public static List<PodspecSelection> CanonicalizeSelectionQuery(IEnumerable<string> specNames)
		{
			var selections = new List<PodspecSelection>();
			PodspecSelection selection;

			foreach (var name in specNames)
			{
				if (string.IsNullOrWhiteSpace(name))
					continue;

				var nameParts = name?.Split(new[] { '/' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
				if (nameParts == null || nameParts.Length == 0)
					continue;
				selection = selections.Find(s => string.Equals(s.RequestedName, nameParts[0], StringComparison.OrdinalIgnoreCase));
				if (selection == null)
					selections.Add(selection = new PodspecSelection { RequestedName = nameParts[0] });
				if (nameParts.Length > 1)
				{
					// Skips a subspec already requested under any casing.
					var requestedSubspecName = selection.RequestedSubspecs.Find(s => string.Equals(s, nameParts[1], StringComparison.OrdinalIgnoreCase));
					if (requestedSubspecName == null)
						selection.RequestedSubspecs.Add(nameParts[1]);
				}
			}
			return selections;
		}

		public static IEnumerable<PodspecSelection> Query(IEnumerable<string> specNames, bool update = false)
		{
			// This is a lazy iterator, so neither canonicalization nor `pod list` runs until
			// enumeration begins.
			var selections = CanonicalizeSelectionQuery(specNames);

			foreach (var identifier in List(update))
			{
				foreach (var selection in selections)
				{
					if (!string.IsNullOrWhiteSpace(selection.RequestedName)
					    && !string.IsNullOrEmpty(identifier.Name)
					    && string.Equals(selection.RequestedName, identifier.Name, StringComparison.OrdinalIgnoreCase))
					{
						// The first selection matching a listed pod takes its identifier and is
						// removed, so later listings cannot match it again. The break leaves the
						// inner foreach before its enumerator advances over the modified list,
						// which would throw.
						selection.MatchingIdentifier = identifier;
						selections.Remove(selection);
						yield return selection;
						break;
					}
				}
			}
			// Leftovers matched no listed pod and come out last with MatchingIdentifier still
			// null.
			foreach (var invalid in selections)
				yield return invalid;
		}
	}
}
