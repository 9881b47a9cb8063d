using ClangSharp.Interop;

namespace Clang {
	// A location as the preprocessor presents it (after #line).
	public record PresumedLoc (string FileName, int Line);

	public class SourceManager {
		internal SourceManager ()
		{
		}

		public bool IsInSystemHeader (CXSourceLocation location) => location.IsInSystemHeader;
	}
}
