using System;
using System.Diagnostics;
using System.IO;

namespace Sharpie {
	public class ProcessException : Exception {
		public int ExitCode { get; }

		public ProcessException (string fileName, int exitCode)
			: base (string.Format ("{0} exited with code {1}", fileName, exitCode))
		{
			ExitCode = exitCode;
		}
	}

	/// <summary>
	/// Runs a program to its end. A missing program throws Win32Exception; a nonzero exit code
	/// throws ProcessException.
	/// </summary>
	public static class ProcessRunner {
		public static void Run (string fileName, ProcessArguments arguments, Action<StreamReader, StreamReader> readHandler = null, bool redirectStandardOutput = true, bool redirectStandardError = true)
		{
			Run<object> (fileName, arguments, (stdout, stderr) => {
				readHandler?.Invoke (stdout, stderr);
				return null;
			}, redirectStandardOutput, redirectStandardError);
		}

		public static T Run<T> (string fileName, ProcessArguments arguments, Func<StreamReader, StreamReader, T> readHandler, bool redirectStandardOutput = true, bool redirectStandardError = true)
		{
			var startInfo = new ProcessStartInfo (fileName) {
				UseShellExecute = false,
				RedirectStandardOutput = redirectStandardOutput,
				RedirectStandardError = redirectStandardError,
			};
			foreach (var arg in arguments)
				startInfo.ArgumentList.Add (arg);

			using (var process = Process.Start (startInfo)) {
				// Both streams are read to their end while the process runs, so neither pipe can
				// fill up; the handler then reads them from memory.
				var stdout = redirectStandardOutput ? ReadAllAsync (process.StandardOutput) : null;
				var stderr = redirectStandardError ? ReadAllAsync (process.StandardError) : null;
				process.WaitForExit ();
				if (process.ExitCode != 0)
					throw new ProcessException (fileName, process.ExitCode);
				return readHandler (stdout?.Result, stderr?.Result);
			}
		}

		static async System.Threading.Tasks.Task<StreamReader> ReadAllAsync (StreamReader reader)
		{
			var buffer = new MemoryStream ();
			await reader.BaseStream.CopyToAsync (buffer);
			buffer.Position = 0;
			return new StreamReader (buffer);
		}
	}
}
