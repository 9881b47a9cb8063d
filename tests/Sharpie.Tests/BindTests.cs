/*
 * Each test parses data/bind/Api.h with the Clang Driver, hands the parsed translation unit to a
 * BindingFrontend and checks the printed C# documents as text. BindApi fills a dictionary of file
 * name to printed text from the TranslationUnitParsed handler, and the tests read it only after
 * Run returns, so they rely on the event being raised during Run. The optional callback runs in
 * that same handler after the whole unit is bound, which lets SingleDecls bind single declarations
 * against the live tree. The other tests vary the frontend's namespace, document splitting, target
 * and massager list, and check the Verify hints gathered in binder.Verifies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clang;
using Clang.Ast;
using ICSharpCode.NRefactory.CSharp;
using Sharpie.Bind;
using Xunit;
using static Sharpie.Bind.MassagerAction;

namespace Sharpie.Tests {
	public class BindTests {
		// Binds data/bind/Api.h, whose Foundation is a system framework.
		static Dictionary<string, string> BindApi (BindingFrontend binder, Action<TranslationUnitDecl> more = null)
		{
			var docs = new Dictionary<string, string> ();
			var driver = new Driver ();
			driver.TranslationUnitParsed += tu => {
				foreach (var doc in binder.Bind (tu).AllDocuments)
					docs [doc.FileName] = Print (binder, doc);
				more?.Invoke (tu);
			};
			var data = SharpieProcess.Data ("bind");
			// -x objective-c makes clang read the .h as Objective-C, and -iframework adds
			// data/bind/Frameworks as a system framework search path.
			Assert.Equal (0, driver.Run (new [] { Path.Combine (data, "Api.h") },
				new [] { "-x", "objective-c", "-target", "arm64-apple-macosx", "-iframework", Path.Combine (data, "Frameworks") }));
			return docs;
		}

		static string Print (BindingFrontend binder, AstNode doc)
		{
			var writer = new StringWriter ();
			// Write renders the node into the StringWriter, so each document becomes one string
			// with the frontend's own tabs and newlines.
			binder.Write (doc, writer);
			return writer.ToString ();
		}

		/// <summary>
		/// Each part only has to occur somewhere in the text; neither the order of the parts nor
		/// overlap between them is checked.
		/// </summary>
		static void Has (string text, params string [] parts)
		{
			foreach (var part in parts)
				Assert.Contains (part, text);
		}

		[Fact]
		public void DefaultBinding ()
		{
			var binder = new BindingFrontend ();
			var docs = BindApi (binder);
			var api = docs ["ApiDefinitions.cs"];
			// The expected strings carry exact tabs and newlines, so any change to the writer's
			// layout breaks them even when the binding itself is unchanged.
			Has (api, "using Foundation;\nusing ObjCRuntime;\nusing UIKit;\n",
				"// @interface SPWidget : NSObject <NSCoding>\n[BaseType (typeof (NSObject))]\ninterface SPWidget : NSCoding\n",
				"[Static]\n\t[Export (\"widgetWithKind:\")]\n\tSPWidget WidgetWithKind (SPKind kind);",
				"Copy)]\n\t[NullAllowed]\n\tstring Title { get; set; }",
				"Weak)]\n\t[NullAllowed]\n\tISPDelegate Delegate",
				"bool Empty { [Bind (\"isEmpty\")] get; }",
				"string[] Names { get; }",
				"bool Save ([NullAllowed] out NSError error);",
				"interface ISPDelegate\n{\n}",
				"// @protocol SPDelegate <NSObject>\n[Protocol]\ninterface SPDelegate\n",
				"// -(void)didFinish:(id _Nonnull)sender;\n\t[Abstract]\n\t[Export (\"didFinish:\")]\n\tvoid DidFinish (NSObject sender);",
				"[Export (\"level\")]\n\tnint Level",
				"[Category]\n[BaseType (typeof (SPWidget))]\ninterface SPWidget_Extras\n",
				"void Reset ();",
				"[Static]\n[Verify (ConstantsInterfaceAssociation)]\npartial interface Constants\n",
				"[Field (\"SPKey\", \"__Internal\")]\n\tNSString SPKey { get; }",
				"[Export (\"count\")]\n\t[Verify (MethodToProperty)]\n\tnuint Count { get; }",
				"[Verify (StronglyTypedNSArray)]\n\tNSObject[] Items { get; }");
			// With the default massagers no [Model] attribute is written, and declarations from
			// the system Foundation framework get no interface of their own.
			Assert.DoesNotContain ("Model", api);
			Assert.DoesNotContain ("interface NSString", api);
			Has (docs ["StructsAndEnums.cs"], "using System;\nusing System.Runtime.InteropServices;\nusing Foundation;\nusing ObjCRuntime;\n",
				"[Native]\npublic enum SPKind : long\n{\n\tNone = 0,\n\tBig = 5\n}",
				"// typedef NS_OPTIONS(NSUInteger, SPFlags)\n[Native]\n[Flags]\npublic enum SPFlags : ulong\n{\n\tRead = 1,\n\tWrite = 2\n}",
				"public enum SPPlain : uint\n{\n\tOne = 1\n}",
				"[StructLayout (LayoutKind.Sequential)]\npublic struct SPPoint\n{\n\tpublic int x;\n\n\tpublic nfloat y;\n}",
				"public delegate void SPHandler (bool done, [NullAllowed] NSError error);",
				"static class CFunctions\n{\n\t// extern int SPCount (int level);\n\t[DllImport (\"__Internal\")]\n\t[Verify (PlatformInvoke)]\n\tstatic extern int SPCount (int level);");
			// Each entry prints as its key followed by its declarations, e.g. "MethodToProperty"
			// then "SPWidget.Count". The expected line fixes the order in which Verifies yields
			// its keys.
			Assert.Equal ("MethodToProperty SPWidget.Count StronglyTypedNSArray SPWidget.Items ConstantsInterfaceAssociation Constants.SPKey PlatformInvoke CFunctions.SPCount",
				string.Join (" ", binder.Verifies.Select (v => v.Key + " " + string.Join (" ", v.Value))));
		}

		[Fact]
		public void MassagersNamespaceAndNoSplit ()
		{
			// Excluding MethodToProperty keeps count as the method `nuint Count ()`, excluding the
			// array massager leaves `NSArray Items`, and including protocolmodel adds [Model] to
			// SPDelegate. One name is given in lower case and one with a Massager suffix.
			var binder = new BindingFrontend { Namespace = "Foundation.Acme", SplitDocuments = false, BindingTarget = BindingTarget.OSX,
				MassagerActions = { new Massager ("MethodToProperty", Exclude), new Massager ("StronglyTypedNSArrayMassager", Exclude), new Massager ("protocolmodel", Include) } };
			// With SplitDocuments off there is exactly one document, ApiDefinitions.cs. The OSX
			// target gives `using AppKit;` where the default run gives UIKit.
			var (name, text) = Assert.Single (BindApi (binder));
			Assert.Equal ("ApiDefinitions.cs", name);
			// No using for a namespace enclosing the tree's.
			Has (text, "using System;\nusing System.Runtime.InteropServices;\nusing AppKit;\nusing ObjCRuntime;\n\nnamespace Foundation.Acme\n{\n",
				"\tpublic enum SPKind : long", "\t\tnuint Count ();", "\t\tNSArray Items { get; }", "[Protocol]\n\t[Model]\n\t[BaseType (typeof (NSObject))]\n\tinterface SPDelegate");

			binder = new BindingFrontend { MassagerActions = { new Massager ("GenerateUsingStatements", Exclude) } };
			// Without GenerateUsingStatements no using lines are written, so names are written in
			// full, as Foundation.Export and ObjCRuntime.NativeHandle.
			Has (BindApi (binder) ["ApiDefinitions.cs"], "[Foundation.Export (\"initWithName:\")]\n\tObjCRuntime.NativeHandle Constructor (string name);");

			binder = new BindingFrontend { MassagerActions = { new Massager ("NoSuchThing", Exclude) } };
			// An unknown massager name surfaces as an ArgumentException thrown out of BindApi.
			Assert.Contains ("unknown massager 'NoSuchThing'", Assert.Throws<ArgumentException> (() => BindApi (binder)).Message);
		}

		[Fact]
		public void SingleDecls ()
		{
			var binder = new BindingFrontend ();
			string plain = null, method = null;
			BindApi (binder, tu => {
				var p = tu.Decls.OfType<EnumDecl> ().First (e => e.Name == "SPPlain");
				// The enum's integer type binds to "uint" and its first constant binds under its
				// full native name, giving "uint SPPlainOne = 1", while in StructsAndEnums.cs the
				// same member is written as One.
				plain = p.IntegerQualType.Bind () + " " + BindingGenerator.Bind (p.Decls<EnumConstantDecl> ().First ()).GetText ();
				var widget = tu.Decls.OfType<ObjCInterfaceDecl> ().First (i => i.Name == "SPWidget");
				// Binding one method gives back its owning interface with only that method inside,
				// as the expected text shows.
				method = Print (binder, binder.Bind (widget.Methods.First (m => m.Selector == "run:")));
			});
			Assert.Equal ("uint SPPlainOne = 1", plain);
			Has (method, "interface SPWidget : NSCoding\n{\n\t// -(void)run:(SPHandler _Nonnull)handler;\n\t[Export (\"run:\")]\n\tvoid Run (SPHandler handler);\n}");
		}
	}
}
