/*
 * Runs `sharpie bootstrap` in a fresh directory twice. The first run has no LLVM folder to find
 * and must fail; the test then builds the folder layout the tool looks for and checks the Clang
 * binding sources it generates.
 */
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
			// Nothing under dir exists yet, so the tool has to fail with exit code 1 and name the
			// missing LLVM/Clang.
			Assert.True (code == 1 && err.Contains ("unable to locate LLVM/Clang"), err);

			// The README's steps: LLVM's headers, the output folder, this machine's multiarch C headers.
			var llvm = Directory.GetDirectories ("/usr/lib", "llvm-*").Order ().Last (d => File.Exists (d + "/include/clang/AST/AST.h"));
			Directory.CreateDirectory (dir + "/llvm/_install");
			File.CreateSymbolicLink (dir + "/llvm/_install/include", llvm + "/include");
			Directory.CreateDirectory (dir + "/Clang/libclang-mono");
			var cpath = Directory.GetDirectories ("/usr/include", "*-linux-gnu").First (d => Directory.Exists (d + "/bits"));

			(code, _, err) = Run (dir, new Dictionary<string, string> { ["CPATH"] = cpath }, "bootstrap");
			Assert.True (code == 0, err);
			// Both enum members must be written with a numeric value, e.g. "Function = 12,".
			Assert.All (new [] { "Function", "ObjCInterface" }, k => Assert.Matches ($@"\s{k} = \d+,", Ast ("DeclKind")));
			Assert.Matches (@"\[Decl \(DeclKind.Function\)][\s\S]*override void Accept \(", Ast ("FunctionDecl"));
			Assert.All (new [] { "Ast", "Decl" }, n => Assert.Contains ($"class {n}Visitor", Ast (n + "Visitor")));
			Assert.Contains ("namespace Clang.Lex", Read ("Lex/Generated/TokenKind.cs"));
			Assert.Contains ("#define BRIDGE_METHOD(", Read ("libclang-mono/ast-visitor.cpp"));
			// RecursiveASTVisitor's hooks are non-virtual; each public one is bridged.
			Assert.Contains ("BRIDGE_METHOD(false, VisitObjCInterfaceDecl, ObjCInterfaceDecl, D);", Read ("libclang-mono/ast-visitor.cpp"));
			Assert.Contains ("public virtual extern bool TraverseDecl (Decl decl);", Ast ("RecursiveAstVisitor"));
		}
	}
}
