using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clang;
using Clang.Ast;
using ICSharpCode.NRefactory.CSharp;
using Sharpie.Bind;
using Sharpie.Bind.Attributes;
using Sharpie.Bind.Massagers;
using Xunit;

namespace Sharpie.Tests {
	public class BindTests {
		static string DataDir ()
		{
			var dir = AppContext.BaseDirectory;
			while (!File.Exists (Path.Combine (dir, "Sharpie.sln")))
				dir = Path.GetDirectoryName (dir.TrimEnd ('/'));
			return Path.Combine (dir, "tests", "data", "bind");
		}

		// Parses data/bind/Api.h (its Foundation is a system framework) and binds it; gives the
		// printed documents by file name (empty documents as "").
		static Dictionary<string, string> BindApi (BindingFrontend binder, Action<TranslationUnitDecl> more = null)
		{
			var docs = new Dictionary<string, string> ();
			var driver = new Driver ();
			driver.TranslationUnitParsed += tu => {
				foreach (var doc in binder.Bind (tu).AllDocuments)
					docs [doc.FileName] = doc.Members.Count == 0 ? "" : Print (binder, doc);
				more?.Invoke (tu);
			};
			var data = DataDir ();
			var rc = driver.Run (new [] { Path.Combine (data, "Api.h") },
				new [] { "-x", "objective-c", "-target", "arm64-apple-macosx", "-iframework", Path.Combine (data, "Frameworks") });
			Assert.Equal (0, rc);
			return docs;
		}

		static string Print (BindingFrontend binder, AstNode doc)
		{
			var writer = new StringWriter ();
			binder.Write (doc, writer);
			return writer.ToString ();
		}

		static void Has (string text, params string [] lines)
		{
			foreach (var line in lines)
				Assert.Contains (line, text);
		}

		[Fact]
		public void ClassProtocolAndCategory ()
		{
			var api = BindApi (new BindingFrontend { BindingTarget = BindingTarget.Device }) ["ApiDefinitions.cs"];
			Has (api, "using Foundation;\nusing ObjCRuntime;\nusing UIKit;\n",
				"// @interface SPWidget : NSObject <NSCoding>\n[BaseType (typeof (NSObject))]\ninterface SPWidget : NSCoding\n",
				"[Export (\"initWithName:\")]\n\tNativeHandle Constructor (string name);",
				"[Static]\n\t[Export (\"widgetWithKind:\")]\n\tSPWidget WidgetWithKind (SPKind kind);",
				"[Export (\"title\", ArgumentSemantic.Copy)]\n\t[NullAllowed]\n\tstring Title { get; set; }",
				"[Export (\"delegate\", ArgumentSemantic.Weak)]\n\t[NullAllowed]\n\tISPDelegate Delegate { get; set; }",
				"bool Empty { [Bind (\"isEmpty\")] get; }",
				"string[] Names { get; }",
				"bool Save ([NullAllowed] out NSError error);",
				"void Run (SPHandler handler);",
				"interface ISPDelegate\n{\n}",
				"// @protocol SPDelegate <NSObject>\n[Protocol]\ninterface SPDelegate\n",
				"// -(void)didFinish:(id _Nonnull)sender;\n\t[Abstract]\n\t[Export (\"didFinish:\")]\n\tvoid DidFinish (NSObject sender);",
				"[Export (\"level\")]\n\tnint Level { get; set; }",
				"[Category]\n[BaseType (typeof (SPWidget))]\ninterface SPWidget_Extras\n",
				"void Reset ();");
			Assert.DoesNotContain ("Model", api);
			Assert.DoesNotContain ("interface NSString", api);
		}

		[Fact]
		public void EnumsStructsDelegatesFunctionsAndConstants ()
		{
			var binder = new BindingFrontend { BindingTarget = BindingTarget.OSX };
			var docs = BindApi (binder);
			Has (docs ["StructsAndEnums.cs"], "using System;\nusing System.Runtime.InteropServices;\nusing Foundation;\nusing ObjCRuntime;\n",
				"[Native]\npublic enum SPKind : long\n{\n\tNone = 0,\n\tBig = 5\n}",
				"// typedef NS_OPTIONS(NSUInteger, SPFlags)\n[Native]\n[Flags]\npublic enum SPFlags : ulong\n{\n\tRead = 1,\n\tWrite = 2\n}",
				"public enum SPPlain : uint\n{\n\tOne = 1\n}",
				"[StructLayout (LayoutKind.Sequential)]\npublic struct SPPoint\n{\n\tpublic int x;\n\n\tpublic nfloat y;\n}",
				"public delegate void SPHandler (bool done, [NullAllowed] NSError error);",
				"static class CFunctions\n{\n\t// extern int SPCount (int level);\n\t[DllImport (\"__Internal\")]\n\t[Verify (PlatformInvoke)]\n\tstatic extern int SPCount (int level);");
			Has (docs ["ApiDefinitions.cs"], "using AppKit;",
				"[Static]\n[Verify (ConstantsInterfaceAssociation)]\npartial interface Constants\n",
				"[Field (\"SPKey\", \"__Internal\")]\n\tNSString SPKey { get; }",
				"[Export (\"count\")]\n\t[Verify (MethodToProperty)]\n\tnuint Count { get; }",
				"[Export (\"items\")]\n\t[Verify (StronglyTypedNSArray)]\n\tNSObject[] Items { get; }");
			Assert.Equal (new [] { "SPWidget.Count" }, binder.Verifies [VerifyHint.MethodToProperty]);
			Assert.Equal (new [] { "SPWidget.Items" }, binder.Verifies [VerifyHint.StronglyTypedNSArray]);
			Assert.Equal (new [] { "Constants.SPKey" }, binder.Verifies [VerifyHint.ConstantsInterfaceAssociation]);
			Assert.Equal (new [] { "CFunctions.SPCount" }, binder.Verifies [VerifyHint.PlatformInvoke]);
		}

		[Fact]
		public void MassagersNamespaceAndNoSplit ()
		{
			var binder = new BindingFrontend { Namespace = "Acme", SplitDocuments = false };
			binder.MassagerActions.Add (new Massager ("MethodToProperty", MassagerAction.Exclude));
			binder.MassagerActions.Add (new Massager ("StronglyTypedNSArrayMassager", MassagerAction.Exclude));
			binder.MassagerActions.Add (new Massager ("protocolmodel", MassagerAction.Include));
			var docs = BindApi (binder);
			Assert.Equal (new [] { "ApiDefinitions.cs" }, docs.Keys);
			var text = docs ["ApiDefinitions.cs"];
			Has (text, "using System;\n", "\nnamespace Acme\n{\n", "\tpublic enum SPKind : long", "\t\tnuint Count ();",
				"\t\tNSArray Items { get; }", "[Protocol]\n\t[Model]\n\t[BaseType (typeof (NSObject))]\n\tinterface SPDelegate");
			Assert.False (binder.Verifies.ContainsKey (VerifyHint.MethodToProperty));

			binder = new BindingFrontend ();
			binder.MassagerActions.Add (new Massager ("GenerateUsingStatements", MassagerAction.Exclude));
			text = BindApi (binder) ["ApiDefinitions.cs"];
			Has (text, "[Foundation.Export (\"initWithName:\")]", "ObjCRuntime.NativeHandle Constructor (string name);");
			Assert.DoesNotContain ("using Foundation;", text);

			binder = new BindingFrontend ();
			binder.MassagerActions.Add (new Massager ("NoSuchThing", MassagerAction.Exclude));
			var error = Assert.Throws<ArgumentException> (() => BindApi (binder));
			Assert.Contains ("unknown massager 'NoSuchThing'", error.Message);
		}

		[Fact]
		public void SingleDeclsTypesAndEnumConstants ()
		{
			string plainType = null, one = null, method = null;
			BindApi (new BindingFrontend (), tu => {
				var plain = tu.Decls.OfType<EnumDecl> ().First (e => e.Name == "SPPlain");
				plainType = plain.IntegerQualType.Bind ().ToString ();
				var member = BindingGenerator.Bind (plain.Decls<EnumConstantDecl> ().First ());
				member.Name = "Uno";
				one = member.GetText ();
				var widget = tu.Decls.OfType<ObjCInterfaceDecl> ().First (i => i.Name == "SPWidget");
				var frontend = new BindingFrontend ();
				method = Print (frontend, frontend.Bind (widget.Methods.First (m => m.Selector == "run:")));
			});
			Assert.Equal ("uint", plainType);
			Assert.Equal ("Uno = 1", one);
			Has (method, "interface SPWidget : NSCoding\n{\n\t// -(void)run:(SPHandler _Nonnull)handler;\n\t[Export (\"run:\")]\n\tvoid Run (SPHandler handler);\n}");
			Assert.DoesNotContain ("Title", method);

			// The bootstrap's use: qualified names become usings, except the tree's own namespace.
			var tree = new SyntaxTree ();
			var ns = new NamespaceDeclaration ("Clang.Ast");
			var type = new TypeDeclaration { Name = "Kind", ClassType = ClassType.Enum };
			type.Attributes.Add (new AttributeSection (new ICSharpCode.NRefactory.CSharp.Attribute { Type = AstType.Create ("System.Flags") }));
			type.BaseTypes.Add (AstType.Create ("Clang.Ast.Base"));
			ns.Members.Add (type);
			tree.Members.Add (ns);
			tree.AcceptVisitor (new GenerateUsingStatementsMassager ());
			Has (tree.GetText (), "using System;\n\nnamespace Clang.Ast\n{\n\t[Flags]\n\tenum Kind : Base\n");
		}
	}
}
