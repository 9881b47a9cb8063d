using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static Sharpie.Tests.SharpieProcess;

namespace Sharpie.Tests {
	public class BootstrapTests {
		readonly string dir = TempDir ();

		string Read (string path) => File.ReadAllText ($"{dir}/Clang/{path}");

		string Ast (string name) => Read ($"Ast/Generated/{name}.cs");

		[Fact]
		public void FindsLlvmAndWritesTheBinding ()
		{
			var (code, _, err) = Run (dir, "bootstrap");
			Assert.True (code == 1 && err.Contains ("unable to locate LLVM/Clang"), err);

			var llvm = Directory.GetDirectories ("/usr/lib", "llvm-*").Order ().Last (d => File.Exists (d + "/include/clang/AST/AST.h"));
			Directory.CreateDirectory (dir + "/llvm/_install");
			File.CreateSymbolicLink (dir + "/llvm/_install/include", llvm + "/include");
			Directory.CreateDirectory (dir + "/Clang/libclang-mono");

			// The stand-in Xcode, its macOS SDK given Debian's C headers (arch's in usr/local),
			// xlocale.h for libc++ on Darwin, features.h: _GNU_SOURCE, no Darwin __nonnull.
			var xcode = dir + "/Xcode.app";
			CopyDirectory (Root + "/stubs/Xcode.app", xcode);
			var sdk = Directory.GetDirectories (xcode, "MacOSX*.sdk", SearchOption.AllDirectories) [0];
			var local = Directory.CreateDirectory (sdk + "/usr/local/include").FullName;
			File.CreateSymbolicLink (sdk + "/usr/include", "/usr/include");
			foreach (var e in new DirectoryInfo (Directory.GetDirectories ("/usr/include", "*-linux-gnu*").First (d => Directory.Exists (d + "/bits"))).GetFileSystemInfos ())
				File.CreateSymbolicLink ($"{local}/{e.Name}", e.FullName);
			File.CreateSymbolicLink (local + "/xlocale.h", "/usr/include/locale.h");
			File.WriteAllText (local + "/features.h", "#ifndef _FEATURES_H\n#define _GNU_SOURCE 1\n#undef __nonnull\n#endif\n#include_next <features.h>\n");

			(code, _, err) = Run (dir, new Dictionary<string, string> { ["DEVELOPER_DIR"] = xcode + "/Contents/Developer" }, "bootstrap");
			Assert.True (code == 0, err);
			Assert.All (new [] { "Function", "ObjCInterface" }, k => Assert.Matches ($@"\s{k} = \d+,", Ast ("DeclKind")));
			Assert.Matches (@"\[Decl \(DeclKind.Function\)][\s\S]*override void Accept \(", Ast ("FunctionDecl"));
			Assert.All (new [] { "Ast", "Decl" }, n => Assert.Contains ($"class {n}Visitor", Ast (n + "Visitor")));
			Assert.Contains ("namespace Clang.Lex", Read ("Lex/Generated/TokenKind.cs"));
			Assert.Contains ("#define BRIDGE_METHOD(", Read ("libclang-mono/ast-visitor.cpp"));
		}
	}
}
