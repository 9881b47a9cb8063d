using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clang;
using Clang.Ast;
using Clang.Frontend;
using Xunit;

namespace Sharpie.Tests {
	public class ClangTests {
		/// <summary>
		/// -c compiles without linking; -Wno-nullability-completeness silences clang's warnings for
		/// pointers left without a nullability annotation.
		/// </summary>
		static readonly string [] objcArgs = { "-c", "-x", "objective-c", "-Wno-nullability-completeness" };

		static string DataDir () => SharpieProcess.Data ("clang");

		/// <summary>
		/// The handler keeps the last unit raised; Run must return 0. Passing a Driver lets a
		/// caller set options such as AstOutputPath before the run.
		/// </summary>
		static TranslationUnitDecl Parse (Driver driver = null)
		{
			TranslationUnitDecl tu = null;
			driver = driver ?? new Driver ();
			driver.TranslationUnitParsed += t => tu = t;
			var dir = DataDir ();
			Assert.Equal (0, driver.Run (new [] { Path.Combine (dir, "Sample.h"), Path.Combine (dir, "other", "Other.h") }, objcArgs));
			return tu;
		}

		static void AssertSample (TranslationUnitDecl tu)
		{
			var foo = tu.Decls<ObjCInterfaceDecl> ().Single (d => d.Name == "Foo");
			Assert.Equal ("NSObject", foo.SuperClass.Name);
			Assert.Equal ("Named", foo.Protocols.Single ().Name);
			Assert.Equal ("doIt:with:", foo.Methods.Single ().Selector);
			// The second parameter is a block; CanonicalQualType looks through typedef sugar, so
			// the check holds even when the parameter is declared through a typedef.
			Assert.IsType<BlockPointerType> (foo.Methods.Single ().Parameters [1].QualType.CanonicalQualType.Type);
			var name = foo.Properties.Single ();
			Assert.Equal (NullabilityKind.Nullable, name.QualType.Nullability);
			// Attributes is a bit set, so Copy is tested with a mask rather than by equality.
			Assert.True ((name.Attributes & ObjCPropertyAttributeKind.Copy) != 0);
			Assert.Equal ("setName:", name.SetterName);

			// Only the complete enum definition is taken, so forward declarations of the same enum
			// do not make Single throw.
			var color = tu.Decls<EnumDecl> ().Single (d => d.IsCompleteDefinition);
			Assert.Equal (new [] { "Red=0", "Blue=8" }, color.Decls<EnumConstantDecl> ().Select (c => c.Name + "=" + c.Value));
			Assert.Equal ("NSInteger", color.IntegerQualType.ToString ());

			var handler = tu.Decls<TypedefDecl> ().Single (d => d.Name == "Handler");
			Assert.IsType<BlockPointerType> (handler.UnderlyingQualType.Type);

			var function = tu.Decls<FunctionDecl> ().Single (d => d.Name == "foo");
			Assert.Equal ("int foo (int x, const char *y)", NativeCodeGenerator.FunctionDeclSignatureToString (function, true));
			Assert.IsType<PointerType> (function.Parameters [1].QualType.Type);
			// Other.h is parsed into the same unit as Sample.h, so its "other" declaration appears
			// alongside Sample's.
			Assert.Contains (tu.Decls<NamedDecl> (), d => d.Name == "other");
		}

		[Fact]
		public void ParsedHeadersGiveDeclsAndTypes ()
		{
			var tu = Parse ();
			AssertSample (tu);

			// One managed node per native node.
			var foo = tu.Decls<ObjCInterfaceDecl> ().Single (d => d.Name == "Foo");
			// The same native declaration always comes back as the same managed object, so
			// identity comparison works.
			Assert.Same (foo, foo.Methods.Single ().DeclContext);
			// The superclass object is the first interface declaration in the unit, NSObject.
			Assert.Same (foo.SuperClass, tu.Decls.First (d => d is ObjCInterfaceDecl));
			// Builtins (id, SEL, __builtin_va_list) and implicit accessors are not handed on.
			Assert.DoesNotContain (tu.Decls.OfType<NamedDecl> (), d => d.Name == "SEL" || d.Name == "__builtin_va_list");
		}

		[Fact]
		public void SavedAstLoadsBackWithTheSameDecls ()
		{
			// A unique path in the temp folder; the finally block deletes it even when an
			// assertion fails.
			var pch = Path.Combine (Path.GetTempPath (), $"clangtests-{Guid.NewGuid ():N}.pch");
			try {
				var parsed = Parse (new Driver { AstOutputPath = pch });
				TranslationUnitDecl loaded = null;
				var reader = new AstReader ();
				reader.TranslationUnitParsed += t => loaded = t;
				Assert.True (reader.Load (pch));
				// The loaded unit must give the same declarations in the same order, compared by
				// their ToString text.
				Assert.Equal (parsed.Decls.Select (d => d.ToString ()), loaded.Decls.Select (d => d.ToString ()));
				AssertSample (loaded);
				// Load reports a missing file by returning false rather than throwing.
				Assert.False (new AstReader ().Load (pch + ".missing"));
			} finally {
				File.Delete (pch);
			}
		}

		[Fact]
		public void FiltersLeaveDeclsOut ()
		{
			var tu = Parse ();
			// The filter hides methods both from Decls queries and from a visitor's walk; it is
			// reset afterwards so that only the Blacklist shapes the next query.
			tu.DeclFilter = d => !(d is ObjCMethodDecl);
			Assert.Empty (tu.Decls<ObjCInterfaceDecl> ().SelectMany (d => d.Decls<ObjCMethodDecl> ()));
			var order = new Order ();
			tu.Accept (order);
			Assert.DoesNotContain ("method doIt:with:", order.Events);
			tu.DeclFilter = null;

			// AllowedDirectories is static, shared state; once it has an entry only declarations
			// from the listed folders are returned. It is cleared in finally so a failed assertion
			// cannot leave it set.
			Blacklist.AllowedDirectories.Add (Path.Combine (DataDir (), "other"));
			try {
				Assert.Equal (new [] { "other" }, tu.Decls.OfType<NamedDecl> ().Select (d => d.Name));
			} finally {
				Blacklist.AllowedDirectories.Clear ();
			}
		}

		/// <summary>
		/// Records interface entries and exits, and each method once, on Enter only.
		/// </summary>
		class Order : AstVisitor {
			public List<string> Events { get; } = new List<string> ();

			public override void VisitObjCInterfaceDecl (ObjCInterfaceDecl decl, VisitKind visitKind)
			{
				Events.Add (visitKind + " " + decl.Name);
			}

			public override void VisitObjCMethodDecl (ObjCMethodDecl decl, VisitKind visitKind)
			{
				if (visitKind == VisitKind.Enter)
					Events.Add ("method " + decl.Selector);
			}
		}

		[Fact]
		public void VisitorEntersAndLeavesContainers ()
		{
			var order = new Order ();
			Parse ().Accept (order);
			// Events containing "rename" are filtered out before comparing.
			Assert.Equal (new [] { "Enter NSObject", "method init", "Leave NSObject", "Enter Foo", "method doIt:with:", "Leave Foo" },
				order.Events.Where (e => !e.Contains ("rename")));
		}

		class Counter : DiagnosticConsumer {
			public List<string> Messages { get; } = new List<string> ();

			public override void HandleDiagnostic (DiagnosticLevel level, string message)
			{
				// Calling the base keeps its counting, which NumErrors is read from below.
				base.HandleDiagnostic (level, message);
				Messages.Add (message);
			}
		}

		[Fact]
		public void ParseErrorGivesNonZero ()
		{
			var driver = new Driver ();
			var parsed = false;
			driver.TranslationUnitParsed += t => parsed = true;
			var consumer = new Counter ();
			// A parse error gives exit code 1, and the unit is never raised to the handler.
			Assert.Equal (1, driver.Run (new [] { Path.Combine (DataDir (), "Bad.h") }, objcArgs, consumer));
			Assert.False (parsed);
			Assert.Equal (1, consumer.NumErrors);
			Assert.Contains (consumer.Messages, m => m.Contains ("Bad.h:1:") && m.Contains ("error:"));
		}
	}
}
