using System;
using ClangSharp.Interop;
using Clang.Ast;

namespace Clang {
	public readonly struct SourceLocation {
		internal SourceLocation (CXSourceLocation location)
		{
			Location = location;
		}

		public CXSourceLocation Location { get; }

		public override string ToString ()
		{
			Location.GetExpansionLocation (out var file, out var line, out var column, out _);
			return file.Handle == IntPtr.Zero ? "<built-in>" : $"{AstContext.ToString (file.Name)}:{line}:{column}";
		}
	}

	/// <summary>
	/// A location as the preprocessor presents it (after #line), e.g. for diagnostics.
	/// </summary>
	public class PresumedLoc {
		internal PresumedLoc (string fileName, int line, int column)
		{
			FileName = fileName;
			Line = line;
			Column = column;
		}

		public string FileName { get; }

		public int Line { get; }

		public int Column { get; }

		public override string ToString () => $"{FileName}:{Line}:{Column}";
	}

	public class SourceManager {
		internal SourceManager ()
		{
		}

		public bool IsInSystemHeader (SourceLocation location) => location.Location.IsInSystemHeader;

		/// <summary>
		/// The presumed location, or null for a location in no file (builtins, predefines).
		/// </summary>
		public PresumedLoc GetPresumedLoc (SourceLocation location)
		{
			location.Location.GetPresumedLocation (out var fileName, out var line, out var column);
			var name = AstContext.ToString (fileName);
			return string.IsNullOrEmpty (name) || name.StartsWith ("<", StringComparison.Ordinal) ? null : new PresumedLoc (name, (int) line, (int) column);
		}
	}
}
