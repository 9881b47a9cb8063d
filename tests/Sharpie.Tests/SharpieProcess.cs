/*
 * Helpers that run the built program as a user would: the repository root is found by walking up
 * from the test output to Sharpie.sln, and from it the paths to the program's dll and to the test
 * data are built. Run starts `dotnet sharpie.dll` in a chosen directory with stubs/bin ahead of
 * PATH, applies extra environment variables, and returns the exit code and both output streams.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Sharpie.Tests {
	/// <summary>
	/// Runs the built sharpie program as a user does, with stubs/bin first on PATH.
	/// </summary>
	static class SharpieProcess {
		public static string Root { get; } = FindRoot ();

		static string FindRoot ()
		{
			var dir = AppContext.BaseDirectory;
			// If no parent folder has Sharpie.sln, GetDirectoryName ends up returning null and
			// Path.Combine throws ArgumentNullException.
			while (!File.Exists (Path.Combine (dir, "Sharpie.sln")))
				dir = Path.GetDirectoryName (dir);
			return dir;
		}

		/// <summary>
		/// The program's sharpie.dll: its output folder mirrors the tests' (bin/CONFIG/TFM/RID).
		/// </summary>
		public static string Program { get; } = Path.Combine (Root, "Sharpie", Path.GetRelativePath (Path.Combine (Root, "tests", "Sharpie.Tests"), AppContext.BaseDirectory), "sharpie.dll");

		public static void CopyDirectory (string source, string destination)
		{
			foreach (var file in Directory.GetFiles (source, "*", SearchOption.AllDirectories)) {
				// Keeps the relative layout, e.g. source/a/b.txt is copied to destination/a/b.txt;
				// File.Copy throws if the target already exists.
				var target = Path.Combine (destination, Path.GetRelativePath (source, file));
				Directory.CreateDirectory (Path.GetDirectoryName (target));
				File.Copy (file, target);
			}
		}

		/// <summary>
		/// Data ("program", "Foo.h") gives Root/tests/data/program/Foo.h.
		/// </summary>
		public static string Data (params string [] parts) => Path.Combine (Root, "tests", "data", Path.Combine (parts));

		public static string TempDir ()
		{
			// GetRandomFileName gives each call its own folder under sharpie-tests.
			var dir = Path.Combine (Path.GetTempPath (), "sharpie-tests", Path.GetRandomFileName ());
			Directory.CreateDirectory (dir);
			return dir;
		}

		public static (int Code, string Out, string Err) Run (string workingDirectory, params string [] args)
		{
			return Run (workingDirectory, null, args);
		}

		public static (int Code, string Out, string Err) Run (string workingDirectory, IDictionary<string, string> environment, params string [] args)
		{
			var info = new ProcessStartInfo ("dotnet") {
				WorkingDirectory = workingDirectory,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			info.ArgumentList.Add (Program);
			foreach (var arg in args)
				info.ArgumentList.Add (arg);
			// Entries are joined with ':', the Unix PATH separator. Variables from environment are
			// set afterwards, so a PATH passed by a caller replaces this one.
			info.Environment ["PATH"] = Path.Combine (Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable ("PATH");
			foreach (var pair in environment ?? new Dictionary<string, string> ())
				info.Environment [pair.Key] = pair.Value;

			using (var process = Process.Start (info)) {
				// stderr is read asynchronously while stdout is read to the end, so a child that
				// fills one pipe cannot block while the other is being waited on.
				var stderr = process.StandardError.ReadToEndAsync ();
				var stdout = process.StandardOutput.ReadToEnd ();
				// Waiting only after stdout is drained lets ExitCode be read once the process has
				// ended.
				process.WaitForExit ();
				return (process.ExitCode, stdout, stderr.Result);
			}
		}
	}
}
