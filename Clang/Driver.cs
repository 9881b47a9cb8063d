/*
 * Parses one or more C or Objective-C headers with libclang and hands the root declaration to
 * handlers. Driver.Run rewrites the Clang arguments through TranslateArguments and, for several
 * inputs, builds an in-memory wrapper header that includes each input. It then parses, forwards
 * Clang diagnostics to a DiagnosticConsumer, optionally saves the AST and raises
 * TranslationUnitParsed. AstReader loads a saved AST through the same shared Index. Blacklist
 * filters declarations by directory, and ResourceDirectory finds Clang's builtin headers once, on
 * first use, for TranslateArguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ClangSharp.Interop;
using Clang.Ast;
using Clang.Frontend;
using Clang.Tooling;
using Sharpie;

using static ClangSharp.Interop.CXTranslationUnit_Flags;

namespace Clang {
	public class Driver {
		/// <summary>
		/// One libclang index shared by Driver.Run and AstReader.Load for every parse and load; it
		/// is created when the type is initialized and is not disposed here.
		/// </summary>
		internal static readonly CXIndex Index = CXIndex.Create ();

		public string ToolName { get; set; }

		// Always done for several inputs.
		public bool GenerateTopLevelWrapperHeader { get; set; }

		public string AstOutputPath { get; set; }

		public event Action<TranslationUnitDecl> TranslationUnitParsed;

		/// <summary>
		/// A derived driver can override this to consume the unit itself; with no subscribers
		/// nothing happens.
		/// </summary>
		protected virtual void HandleTranslationUnit (TranslationUnitDecl translationUnit) => TranslationUnitParsed?.Invoke (translationUnit);

		// 0 after handing the translation unit on, 1 when Clang reports an error.
		public int Run (string [] sourceFiles, string [] clangArgs, DiagnosticConsumer consumer = null)
		{
			consumer ??= new DiagnosticConsumer ();
			if (sourceFiles == null || sourceFiles.Length == 0) {
				consumer.HandleDiagnostic (DiagnosticLevel.Error, "error: no input files");
				return 1;
			}

			// isObjC is needed before parsing because it picks #import or #include for the wrapper
			// header.
			var args = TranslateArguments (clangArgs ?? Array.Empty<string> (), out var isObjC);
			var mainFile = sourceFiles [0];
			var unsavedFiles = Array.Empty<CXUnsavedFile> ();
			// Input paths are made absolute because the wrapper's name is in the temp directory,
			// so a relative quoted include would resolve there. For example, a.h and b.h with
			// -ObjC give a two-line wrapper of #import lines naming their full paths.
			if (GenerateTopLevelWrapperHeader || sourceFiles.Length > 1) {
				// The wrapper exists only in memory, so a saved AST embeds it and loads without it.
				mainFile = Path.Combine (Path.GetTempPath (), $"{ToolName ?? "clang"}-{Guid.NewGuid ():N}.h");
				var contents = string.Concat (sourceFiles.Select (f => $"{(isObjC ? "#import" : "#include")} \"{Path.GetFullPath (f)}\"\n"));
				unsavedFiles = new [] { CXUnsavedFile.Create (mainFile, contents) };
			}

			try {
				// Function bodies are skipped because only declarations are read.
				// IncludeAttributedTypes keeps nullability as AttributedType nodes, which
				// NativeCodeGenerator reads.
				var flags = CXTranslationUnit_DetailedPreprocessingRecord | CXTranslationUnit_SkipFunctionBodies | CXTranslationUnit_IncludeAttributedTypes;
				if (AstOutputPath != null)
					flags |= CXTranslationUnit_ForSerialization;
				// A failing error code means libclang produced no unit at all; compile errors in
				// the headers arrive as diagnostics instead.
				var error = CXTranslationUnit.TryParse (Index, mainFile, args.ToArray (), unsavedFiles, flags, out var tu);
				if (error != CXErrorCode.CXError_Success) {
					consumer.HandleDiagnostic (DiagnosticLevel.Fatal, $"fatal error: unable to parse {mainFile} ({error})");
					return 1;
				}

				var failed = false;
				for (uint i = 0; i < tu.NumDiagnostics; i++) {
					using (var diagnostic = tu.GetDiagnostic (i)) {
						// This cast relies on DiagnosticLevel following CXDiagnosticSeverity's
						// order, so Error (3) and Fatal (4) set failed. Ignored diagnostics are
						// neither forwarded nor counted as failures.
						var level = (DiagnosticLevel) (int) diagnostic.Severity;
						failed |= level >= DiagnosticLevel.Error;
						if (level != DiagnosticLevel.Ignored)
							consumer.HandleDiagnostic (level, AstContext.ToString (diagnostic.Format (CXDiagnostic.DefaultDisplayOptions)));
					}
				}
				// The check comes after the loop so that the consumer sees every diagnostic, not
				// just the first error.
				if (failed)
					return 1;

				if (AstOutputPath != null) {
					// The AST is saved before the handlers run, so a write failure returns 1
					// without raising TranslationUnitParsed.
					var saveError = tu.Save (AstOutputPath, CXSaveTranslationUnit_Flags.CXSaveTranslationUnit_None);
					if (saveError != CXSaveError.CXSaveError_None) {
						consumer.HandleDiagnostic (DiagnosticLevel.Fatal, $"fatal error: unable to write {AstOutputPath} ({saveError})");
						return 1;
					}
				}

				HandleTranslationUnit (new AstContext (tu).TranslationUnitDecl);
				return 0;
			} finally {
				// The in-memory wrapper buffer is released on every exit path, including the early
				// error returns.
				foreach (var file in unsavedFiles)
					file.Dispose ();
			}
		}

		// Drops -c, turns -arch A into the arch of the -target (on Linux -arch needs a Darwin target),
		// enables blocks for Objective-C and adds Clang's resource directory.
		static List<string> TranslateArguments (string [] clangArgs, out bool isObjC)
		{
			var args = new List<string> ();
			string arch = null, target = null;
			isObjC = false;
			for (var i = 0; i < clangArgs.Length; i++) {
				var arg = clangArgs [i];
				// next is null when a flag is the last argument, which leaves arch or target null.
				var next = i + 1 < clangArgs.Length ? clangArgs [i + 1] : null;
				switch (arg) {
				case "-c":
					continue;
				case "-arch":
				case "--arch":
				case "-target":
				case "-triple":
				case "--triple":
					// All five spellings share this case; only the two that end in "arch" set
					// arch.
					if (arg.EndsWith ("arch", StringComparison.Ordinal))
						arch = next;
					else
						target = next;
					// The value is consumed too, so neither the flag nor its value is copied; the
					// target is added again at the end.
					i++;
					continue;
				case "-x":
					// Unlike the arch and target flags, -x and its value both stay in args. The
					// value is copied on the next iteration through the default case.
					isObjC |= next != null && next.StartsWith ("objective-c", StringComparison.Ordinal);
					break;
				case "-ObjC":
				case "-ObjC++":
					isObjC = true;
					break;
				default:
					if (arg.StartsWith ("--target=", StringComparison.Ordinal)) {
						// The 9 characters skipped are the "--target=" prefix.
						target = arg.Substring (9);
						continue;
					}
					isObjC |= arg.StartsWith ("-xobjective-c", StringComparison.Ordinal);
					break;
				}
				args.Add (arg);
			}

			if (arch != null)
				target = arch + (target != null && target.Contains ('-') ? target.Substring (target.IndexOf ('-')) : "-apple-macosx");
			if (target != null)
				args.AddRange (new [] { "-target", target });
			// The caller's explicit -fblocks or -fno-blocks choice is left untouched.
			if (isObjC && !args.Contains ("-fblocks") && !args.Contains ("-fno-blocks"))
				args.Add ("-fblocks");
			var resourceDir = ResourceDirectory.Find ();
			// A resource directory given by the caller wins; when none is found, nothing is added.
			if (resourceDir != null && !args.Contains ("-resource-dir"))
				args.AddRange (new [] { "-resource-dir", resourceDir });
			return args;
		}
	}

	/// <summary>
	/// Reads a serialized AST, such as one written through Driver.AstOutputPath. It returns false
	/// when the file is missing or libclang can't read it, and raises no event in that case.
	/// </summary>
	public class AstReader {
		public event Action<TranslationUnitDecl> TranslationUnitParsed;

		public bool Load (FilePath path)
		{
			if (!path.FileExists || CXTranslationUnit.Create (Driver.Index, path.FullPath, out var tu) != CXErrorCode.CXError_Success)
				return false;

			// libclang strips type attributes (nullability) from the types of a loaded AST unless
			// the TU's ParsingOptions (the field after six pointers in CXTranslationUnitImpl, as
			// libClangSharp also lays it out) carries IncludeAttributedTypes; it is 0 for a loaded AST.
			var offset = 6 * IntPtr.Size;
			// The field is written only when it reads 0, so an AST whose options are already set
			// is left as it is.
			if (Marshal.ReadInt32 (tu.Handle, offset) == 0)
				Marshal.WriteInt32 (tu.Handle, offset, (int) CXTranslationUnit_IncludeAttributedTypes);

			TranslationUnitParsed?.Invoke (new AstContext (tu).TranslationUnitDecl);
			return true;
		}
	}

	// When AllowedDirectories holds any directory, declarations from files outside them are left out.
	public static class Blacklist {
		public static ICollection<string> AllowedDirectories { get; } = new List<string> ();

		/// <summary>
		/// Each directory is made absolute and given one trailing separator, so "/usr/include"
		/// matches "/usr/include/stdio.h" but not "/usr/include2/x.h". The comparison is ordinal,
		/// and relative entries resolve against the current directory at each call.
		/// </summary>
		internal static bool IsAllowed (string fileName) => AllowedDirectories.Count == 0 || AllowedDirectories.Any (directory =>
			fileName.StartsWith (Path.GetFullPath (directory).TrimEnd (Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal));
	}
}

namespace Clang.Frontend {
	// The severities of CXDiagnosticSeverity, in the same order.
	public enum DiagnosticLevel {
		Ignored,
		Note,
		Warning,
		Error,
		Fatal
	}

	public class DiagnosticConsumer {
		public int NumErrors { get; protected set; }

		public virtual void HandleDiagnostic (DiagnosticLevel level, string message)
		{
			// Error and Fatal increment NumErrors. Notes and warnings are written to standard
			// error as well, but are not counted.
			if (level >= DiagnosticLevel.Error)
				NumErrors++;
			Console.Error.WriteLine (message);
		}
	}
}

namespace Clang.Tooling {
	// Clang's builtin headers (stddef.h, ...), which the NuGet libclang lacks: the newest
	// /usr/lib/llvm-*/lib/clang/* of Debian's libclang-common-*-dev.
	public static class ResourceDirectory {
		/// <summary>
		/// Lazy runs the filesystem search once, on the first Find, and returns that cached result
		/// from then on.
		/// </summary>
		static readonly Lazy<string> directory = new Lazy<string> (() => {
			// The LLVM version sorts first, then the clang directory version. For example,
			// llvm-15/lib/clang/15 beats llvm-14/lib/clang/14.0.0. A directory qualifies only if
			// it holds include/stddef.h.
			var candidates = from llvm in Directory.Exists ("/usr/lib") ? Directory.EnumerateDirectories ("/usr/lib", "llvm-*") : Enumerable.Empty<string> ()
				let clang = Path.Combine (llvm, "lib", "clang")
				where Directory.Exists (clang)
				from dir in Directory.EnumerateDirectories (clang)
				where File.Exists (Path.Combine (dir, "include", "stddef.h"))
				orderby VersionOf (Path.GetFileName (llvm).Substring (5)) descending, VersionOf (Path.GetFileName (dir)) descending
				select dir;
			// Null when nothing qualifies, for example when /usr/lib is absent.
			return candidates.FirstOrDefault ();
		});

		/// <summary>
		/// "15" is padded to "15.0" because Version.TryParse needs at least two components.
		/// Unparseable text becomes 0.0 and sorts last. The Substring (5) call in the query drops
		/// "llvm-".
		/// </summary>
		static Version VersionOf (string text) => Version.TryParse (text.Contains ('.') ? text : text + ".0", out var version) ? version : new Version ();

		public static string Find () => directory.Value;
	}
}
