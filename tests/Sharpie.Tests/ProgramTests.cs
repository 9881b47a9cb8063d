/*
 * End-to-end tests of sharpie's commands, each run through SharpieProcess.Run inside a fresh
 * temporary directory per test and judged by exit code, stdout, stderr and the files written
 * there. Because each test has its own directory, a test that needs a PCH builds it again instead
 * of reusing another test's output.
 */
using System.IO;
using Xunit;
using static Sharpie.Tests.SharpieProcess;

namespace Sharpie.Tests {
	public class ProgramTests {
		readonly string temp = TempDir ();

		[Fact]
		public void UsageVersionAndToolHelp ()
		{
			// With no arguments the usage is printed and the exit code is 0; bind is listed but
			// parse is not, even though later tests run parse.
			var (code, stdout, _) = Run (temp);
			Assert.Equal (0, code);
			Assert.Contains ("  bind ", stdout);
			Assert.DoesNotContain ("  parse ", stdout);
			Assert.Contains ("3.5.76", Run (temp, "-version").Out);
			Assert.Contains ("-nosplit", Run (temp, "help", "bind").Out);
		}

		[Fact]
		public void XcodeListsSdksPathsAndFrameworks ()
		{
			Assert.Contains ("sdk: iphonesimulator17.0", Run (temp, "xcode", "-sdks").Out);
			Assert.EndsWith ("iPhoneOS17.0.sdk\n", Run (temp, "xcode", "-sdkpath", "iphoneos").Out);
			Assert.Contains ("AppKit\t", Run (temp, "xcode", "-frameworks", "macosx").Out);
			var (code, _, stderr) = Run (temp, "xcode", "-sdkpath", "nosuchos");
			Assert.Equal (1, code);
			Assert.Contains ("Unable to locate SDK 'nosuchos'", stderr);
		}

		[Fact]
		public void ParsePrintsDeclarationsAndRoundTripsAPch ()
		{
			var header = Data ("program", "Foo.h");
			Assert.Contains ("- (void)drawWithStyle:(FooStyle)style;", Run (temp, "parse", "-sdk", "iphoneos", header).Out);
			// -o writes Foo.pch relative to the working directory, and the next line reads that
			// PCH back with parse.
			Assert.Equal (0, Run (temp, "parse", "-sdk", "iphoneos", "-o", "Foo.pch", header).Code);
			Assert.Contains ("@interface FooWidget : NSObject", Run (temp, "parse", "Foo.pch").Out);

			// -dry-run only prints the clang arguments it would use, one per line, and exits with
			// 1; arguments after the header, such as -DX=1, are passed through, and -sdk adds
			// -isysroot.
			var (code, stdout, _) = Run (temp, "parse", "-dry-run", "-sdk", "iphoneos", header, "-c", "-DX=1");
			Assert.Equal (1, code);
			Assert.Contains ("    -DX=1", stdout);
			Assert.Contains ("    -isysroot", stdout);

			(code, _, var stderr) = Run (temp, "parse", "Missing.h");
			Assert.Equal (1, code);
			Assert.Contains ("Missing.h", stderr);
		}

		[Fact]
		public void QueryFiltersEvaluatesCodeAndBinds ()
		{
			Assert.Equal (0, Run (temp, "parse", "-sdk", "iphoneos", "-o", "Foo.pch", Data ("program", "Foo.h")).Code);
			// -n keeps only the named declaration, so the output starts with FooWidget and
			// NSString's interface does not appear.
			var stdout = Run (temp, "query", "Foo.pch", "-n", "FooWidget").Out;
			Assert.StartsWith ("@interface FooWidget : NSObject", stdout);
			Assert.DoesNotContain ("NSString :", stdout);
			// A C# expression over decls is evaluated and each result is printed on its own line.
			Assert.Equal ("NSObject\nNSString\nFooWidget\n", Run (temp, "query", "Foo.pch", "decls.OfType<ObjCInterfaceDecl> ().Select (d => d.Name)").Out);
			// With -bind the selected declaration is printed as its C# binding instead of as
			// Objective-C.
			Assert.Contains ("public enum FooStyle : long", Run (temp, "query", "Foo.pch", "-bind", "-n", "FooStyle").Out);
			Assert.Contains ("PCH file must be specified", Run (temp, "query", "Missing.pch").Err);
		}

		[Fact]
		public void BindWritesSplitDefinitionsAndTheVerifyHints ()
		{
			// -p Foo prefixes each output file name, giving FooApiDefinitions.cs and
			// FooStructsAndEnums.cs in the out folder.
			var (code, stdout, _) = Run (temp, "bind", "-sdk", "iphoneos", "-o", "out", "-p", "Foo", Data ("program", "Foo.h"));
			Assert.Equal (0, code);
			var api = File.ReadAllText (Path.Combine (temp, "out", "FooApiDefinitions.cs"));
			Assert.Contains ("[BaseType (typeof (NSObject))]\ninterface FooWidget", api);
			Assert.Contains ("[Export (\"initWithTitle:\")]", api);
			Assert.Contains ("public enum FooStyle : long", File.ReadAllText (Path.Combine (temp, "out", "FooStructsAndEnums.cs")));
			// Verify hints are summarized on stdout with a count of the declarations that carry
			// each one.
			Assert.Contains ("[Verify (MethodToProperty)] found on 1 declaration", stdout);

			(_, stdout, _) = Run (temp, "bind", "-nosplit", "-n", "Foo.Bindings", "-sdk", "macosx", Data ("program", "Foo.h"));
			Assert.Contains ("namespace Foo.Bindings", stdout);
			Assert.Contains ("using AppKit;", stdout);
			Assert.Contains ("Binding Analysis:", stdout);
		}

		[Fact]
		public void BindReadsAnXcodeProjectAndAPodspec ()
		{
			// The project is copied into temp because this test rewrites its project.pbxproj.
			CopyDirectory (Data ("xcode"), temp);

			Assert.Equal (0, Run (temp, "bind", "-o", "xcode", "Sample.xcodeproj").Code);
			Assert.Contains ("interface SMPWidget", File.ReadAllText (Path.Combine (temp, "xcode", "ApiDefinitions.cs")));
			Assert.Contains ("PBXNativeTarget", Run (temp, "xcodeproj", "Sample.xcodeproj").Out);

			// A static library's headers, with a header search path relative to the project, bound from another folder.
			var pbxproj = Path.Combine (temp, "Sample.xcodeproj", "project.pbxproj");
			// Replace changes every occurrence, turning every framework target into a static
			// library and every ${SRCROOT}/include search path into ".".
			File.WriteAllText (pbxproj, File.ReadAllText (pbxproj).Replace ("type.framework", "type.library.static").Replace ("${SRCROOT}/include", "."));
			Assert.Equal (0, Run (Path.Combine (temp, "Sample"), "bind", "-xcodeproj-config", "Debug", "-o", "lib", "../Sample.xcodeproj").Code);
			Assert.Contains ("interface SMPWidget", File.ReadAllText (Path.Combine (temp, "Sample", "lib", "ApiDefinitions.cs")));

			// A podspec in JSON form is accepted as bind input like a header.
			Assert.Equal (0, Run (temp, "bind", "-sdk", "iphoneos", "-o", "pod", Data ("program", "Foo.podspec.json")).Code);
			Assert.Contains ("interface FooWidget", File.ReadAllText (Path.Combine (temp, "pod", "ApiDefinitions.cs")));
		}

		[Fact]
		public void FxdiffShowsTheHeadersThatDiffer ()
		{
			var stdout = Run (temp, "fxdiff", "iphoneos", "macosx", "Foundation").Out;
			Assert.Contains ("macosx14.0 exclusive headers:\n  NSAppleScript.h", stdout);
			Assert.Contains ("+++ Foundation.h (macosx14.0)", stdout);
		}

		[Fact]
		public void DlgenWritesWrappersLoadedWithDlsym ()
		{
			File.Copy (Data ("program", "api.h"), Path.Combine (temp, "api.h"));
			// api_close? gets no null check after dlsym, unlike api_open, and nosuch only produces
			// a message on stderr while the exit code stays 0.
			var (code, _, stderr) = Run (temp, "dlgen", "api.h", "api_open", "api_close?", "nosuch", "-o", "gen.c", "-symbol-list-output", "syms");
			Assert.Equal (0, code);
			var source = File.ReadAllText (Path.Combine (temp, "gen.c"));
			Assert.Contains ("dlsym (handle, \"api_open\");\n\tif (!api_open_ptr)", source);
			Assert.Contains ("dlsym (handle, \"api_close\");\n\treturn 0;", source);
			// gen.h is written next to gen.c.
			Assert.Contains ("EXTERN_C api_status api_open (const char *name, api_callback callback);", File.ReadAllText (Path.Combine (temp, "gen.h")));
			// The symbol list gets each found symbol with a leading underscore, one per line, in
			// the order given.
			Assert.Equal ("_api_open\n_api_close\n", File.ReadAllText (Path.Combine (temp, "syms")));
			Assert.Contains ("symbol not found: nosuch", stderr);
		}

		[Fact]
		public void ExploreDocsVerifyDocsAndExternalAssemblies ()
		{
			Assert.Contains ("open -a /Applications/Sharpie Explorer.app X.pch", Run (temp, "explore", "X.pch").Out);
			Assert.Contains ("open https://", Run (temp, "docs").Out);
			Assert.Contains ("[Verify (PlatformInvoke)]", Run (temp, "verify-docs").Out);
			// Program is passed twice here: once by Run and once as the first argument.
			Assert.Contains ("3.5.76", Run (temp, Program, "-version").Out);
		}
	}
}
