/*
 * Turns a parsed translation unit, or one declaration, into C# binding syntax trees. Bind passes
 * declarations to BindingGenerator, which fills a BindingResult with API definitions and plain
 * types. Document then wraps them in an optional namespace, runs the selected massagers over the
 * tree in table order, and records each [Verify] hint in Verifies. SelectedMassagers starts from
 * the defaults and applies MassagerActions in order, so a later Exclude can undo an earlier
 * Include.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Clang.Ast;

using ICSharpCode.NRefactory.CSharp;

using Sharpie.Bind.Attributes;
using Sharpie.Bind.Massagers;

namespace Sharpie.Bind
{
	public enum BindingTarget
	{
		Device,
		OSX
	}

	public enum MassagerAction
	{
		Include,
		Exclude
	}

	public class Massager
	{
		public Massager (string name, MassagerAction action)
		{
			Name = name;
			Action = action;
		}

		public string Name { get; }

		public MassagerAction Action { get; }
	}

	public class BindingResult
	{
		internal List<EntityDeclaration> Api { get; } = new List<EntityDeclaration> ();
		internal List<EntityDeclaration> Types { get; } = new List<EntityDeclaration> ();
		internal TypeDeclaration Constants, CFunctions;

		/// <summary>
		/// The Constants and CFunctions classes come after the other members and are dropped while
		/// null.
		/// </summary>
		internal IEnumerable<EntityDeclaration> AllApi => Api.Append (Constants).Where (t => t != null);
		internal IEnumerable<EntityDeclaration> AllTypes => Types.Append (CFunctions).Where (t => t != null);

		public IEnumerable<SyntaxTree> AllDocuments { get; internal set; }
	}

	public class BindingFrontend
	{
		// In the order they run; a name matches with or without its Massager suffix, in any case.
		static readonly (string Name, Func<IAstVisitor> Create, bool IsDefault) [] massagers = {
			("StronglyTypedNSArray", () => new StronglyTypedNSArrayMassager (), true),
			("MethodToProperty", () => new MethodToPropertyMassager (), true),
			("ProtocolModel", () => new ProtocolModelMassager (), false),
			("GenerateUsingStatements", () => new GenerateUsingStatementsMassager (), true),
		};

		public string Namespace { get; set; }

		public bool SplitDocuments { get; set; } = true;

		public BindingTarget BindingTarget { get; set; }

		public ICollection<Massager> MassagerActions { get; } = new List<Massager> ();

		// Each hint with the declarations (Type or Type.Member) that got it.
		public IDictionary<VerifyHint, List<string>> Verifies { get; } = new SortedDictionary<VerifyHint, List<string>> ();

		// Declarations in system headers are left out.
		public BindingResult Bind (TranslationUnitDecl tu)
		{
			var result = new BindingResult ();
			var selected = SelectedMassagers ();
			foreach (var decl in tu.Decls.Where (d => !d.AstContext.SourceManager.IsInSystemHeader (d.SourceLocation)))
				BindingGenerator.Bind (decl, result);
			// Unsplit output is one file with the types before the API.
			result.AllDocuments = SplitDocuments ?
				new [] { Document ("ApiDefinitions.cs", result.AllApi, true, selected), Document ("StructsAndEnums.cs", result.AllTypes, false, selected) } :
				new [] { Document ("ApiDefinitions.cs", result.AllTypes.Concat (result.AllApi), true, selected) };
			return result;
		}

		// Any one declaration; a member of an Objective-C container comes in its container's interface.
		public SyntaxTree Bind (Decl decl)
		{
			var result = new BindingResult ();
			var selected = SelectedMassagers ();
			switch (decl) {
			case ObjCMethodDecl or ObjCPropertyDecl:
				// A method or property outside an Objective-C container produces nothing.
				if (decl.DeclContext is ObjCContainerDecl container)
					result.Api.Add (BindingGenerator.BindInterface (container, decl));
				break;
			// A single enum constant binds its whole enum.
			case EnumConstantDecl { DeclContext: EnumDecl enumDecl }:
				BindingGenerator.Bind (enumDecl, result);
				break;
			default:
				BindingGenerator.Bind (decl, result);
				break;
			}
			return Document (null, result.AllTypes.Concat (result.AllApi), true, selected);
		}

		public void Write (AstNode document, TextWriter writer) => document.AcceptVisitor (new CSharpOutputVisitor (writer, FormattingOptionsFactory.CreateMono ()));

		SyntaxTree Document (string fileName, IEnumerable<EntityDeclaration> members, bool isApi, HashSet<string> selected)
		{
			var tree = new SyntaxTree { FileName = fileName };
			var list = members.ToList ();
			// An empty list gives a tree with no using directive and no namespace.
			if (list.Count == 0)
				return tree;

			// The platform using directive is added only when an interface is present: UIKit for
			// Device, AppKit otherwise.
			if (isApi && list.Any (m => m is TypeDeclaration { ClassType: ClassType.Interface }))
				tree.Members.Add (new UsingDeclaration (BindingTarget == BindingTarget.Device ? "UIKit" : "AppKit"));
			if (string.IsNullOrEmpty (Namespace)) {
				tree.Members.AddRange (list);
			} else {
				var ns = new NamespaceDeclaration (Namespace);
				ns.Members.AddRange (list);
				tree.Members.Add (ns);
			}

			// Massagers run in table order, whatever the order of MassagerActions.
			foreach (var massager in massagers.Where (m => selected.Contains (m.Name)))
				tree.AcceptVisitor (massager.Create ());

			// A [Verify] on a type counts for each of its members.
			foreach (var entity in tree.Descendants.OfType<EntityDeclaration> ()) {
				foreach (var attribute in entity.Attributes.SelectMany (s => s.Attributes).Where (a => BindingAttributes.Is (a, "Verify"))) {
					// Only a hint given as a bare identifier is recorded.
					if (!Enum.TryParse<VerifyHint> ((attribute.Arguments.FirstOrDefault () as IdentifierExpression)?.Identifier, out var hint))
						continue;
					// The lists accumulate across every Document call made on this frontend.
					if (!Verifies.TryGetValue (hint, out var usages))
						Verifies [hint] = usages = new List<string> ();
					// A type Foo with members Bar and Baz records "Foo.Bar" and "Foo.Baz"; a
					// member records "Parent.Member".
					if (entity is TypeDeclaration type && type.Members.Count > 0)
						usages.AddRange (type.Members.Select (m => type.Name + "." + m.Name));
					else
						usages.Add (entity.Parent is TypeDeclaration parent ? parent.Name + "." + entity.Name : entity.Name);
				}
			}
			return tree;
		}

		HashSet<string> SelectedMassagers ()
		{
			var selected = massagers.Where (m => m.IsDefault).Select (m => m.Name).ToHashSet ();
			foreach (var action in MassagerActions) {
				var name = action.Name ?? "";
				if (name.EndsWith ("Massager", StringComparison.OrdinalIgnoreCase))
					name = name [..^8];
				// When nothing matches, FirstOrDefault returns the default tuple, whose null Name
				// leads to the exception.
				var known = massagers.FirstOrDefault (m => m.Name.Equals (name, StringComparison.OrdinalIgnoreCase)).Name ??
					throw new ArgumentException ($"unknown massager '{action.Name}' (known massagers: {string.Join (", ", massagers.Select (m => m.Name))})");
				if (action.Action == MassagerAction.Include)
					selected.Add (known);
				else
					selected.Remove (known);
			}
			return selected;
		}
	}
}
