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
	/// <summary>
	/// Device binds against UIKit, OSX against AppKit.
	/// </summary>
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

	/// <summary>
	/// A request to include (run one that is off by default) or exclude a massager by name.
	/// </summary>
	public class Massager
	{
		public Massager (string name, MassagerAction action)
		{
			Name = name;
			Action = action;
		}

		public string Name { get; }

		public MassagerAction Action { get; }

		public override string ToString () => (Action == MassagerAction.Include ? "+" : "-") + Name;
	}

	/// <summary>
	/// The bound documents: ApiDefinitions.cs (interfaces) and StructsAndEnums.cs (enums, structs,
	/// delegates, P/Invokes), or only ApiDefinitions.cs when not split.
	/// </summary>
	public class BindingResult
	{
		internal List<EntityDeclaration> Api { get; } = new List<EntityDeclaration> ();
		internal List<EntityDeclaration> Types { get; } = new List<EntityDeclaration> ();
		internal TypeDeclaration Constants { get; set; }
		internal TypeDeclaration CFunctions { get; set; }

		/// <summary>
		/// The API interfaces, then Constants; the types, then CFunctions.
		/// </summary>
		internal IEnumerable<EntityDeclaration> AllApi => Api.Concat (new [] { Constants }.Where (t => t != null));
		internal IEnumerable<EntityDeclaration> AllTypes => Types.Concat (new [] { CFunctions }.Where (t => t != null));

		internal List<SyntaxTree> Documents { get; } = new List<SyntaxTree> ();

		public IEnumerable<SyntaxTree> AllDocuments => Documents;
	}

	/// <summary>
	/// Binds a translation unit (or one declaration) to C# binding definitions, reworks the trees
	/// with the massagers, and records the [Verify] hints used.
	/// </summary>
	public class BindingFrontend
	{
		/// <summary>
		/// Every massager, in the order they run, and whether it runs by default. A name may be
		/// given with or without its Massager suffix, in any case.
		/// </summary>
		static readonly (string Name, Func<IAstVisitor> Create, bool IsDefault) [] massagers = {
			("StronglyTypedNSArray", () => new StronglyTypedNSArrayMassager (), true),
			("MethodToProperty", () => new MethodToPropertyMassager (), true),
			("ProtocolModel", () => new ProtocolModelMassager (), false),
			("GenerateUsingStatements", () => new GenerateUsingStatementsMassager (), true),
		};

		public static IEnumerable<string> MassagerNames => massagers.Select (m => m.Name);

		public string Namespace { get; set; }

		public bool SplitDocuments { get; set; } = true;

		public BindingTarget BindingTarget { get; set; }

		public ICollection<Massager> MassagerActions { get; } = new List<Massager> ();

		/// <summary>
		/// Each [Verify] hint in the bound trees, with the declarations (Type or Type.Member) that got it.
		/// </summary>
		public IDictionary<VerifyHint, List<string>> Verifies { get; } = new SortedDictionary<VerifyHint, List<string>> ();

		/// <summary>
		/// Binds the declarations of the parsed inputs: those in system headers are left out.
		/// </summary>
		public BindingResult Bind (TranslationUnitDecl tu)
		{
			var result = new BindingResult ();
			var selected = SelectedMassagers ();
			foreach (var decl in tu.Decls) {
				if (!decl.AstContext.SourceManager.IsInSystemHeader (decl.SourceLocation))
					BindingGenerator.Bind (decl, result);
			}
			if (SplitDocuments) {
				result.Documents.Add (Document ("ApiDefinitions.cs", result.AllApi, true, selected));
				result.Documents.Add (Document ("StructsAndEnums.cs", result.AllTypes, false, selected));
			} else {
				result.Documents.Add (Document ("ApiDefinitions.cs", result.AllTypes.Concat (result.AllApi), true, selected));
			}
			return result;
		}

		/// <summary>
		/// One tree for one declaration (any, a system one too): a member of an Objective-C container
		/// comes in its container's interface; a translation unit gives all its declarations.
		/// </summary>
		public SyntaxTree Bind (Decl decl)
		{
			var result = new BindingResult ();
			var selected = SelectedMassagers ();
			switch (decl) {
			case TranslationUnitDecl tu:
				foreach (var child in tu.Decls)
					BindingGenerator.Bind (child, result);
				break;
			case ObjCMethodDecl _:
			case ObjCPropertyDecl _:
				if (decl.DeclContext is ObjCContainerDecl container)
					result.Api.Add (BindingGenerator.BindInterface (container, decl));
				break;
			case EnumConstantDecl constant:
				if (constant.DeclContext is EnumDecl enumDecl)
					BindingGenerator.Bind (enumDecl, result);
				break;
			default:
				BindingGenerator.Bind (decl, result);
				break;
			}
			return Document (null, result.AllTypes.Concat (result.AllApi), true, selected);
		}

		public void Write (AstNode document, TextWriter writer)
		{
			document.AcceptVisitor (new CSharpOutputVisitor (writer, FormattingOptionsFactory.CreateMono ()));
		}

		SyntaxTree Document (string fileName, IEnumerable<EntityDeclaration> members, bool isApi, HashSet<string> selected)
		{
			var tree = new SyntaxTree { FileName = fileName };
			var list = members.ToList ();
			if (list.Count == 0)
				return tree;

			if (isApi && list.Any (m => m is TypeDeclaration t && t.ClassType == ClassType.Interface))
				tree.Members.Add (new UsingDeclaration (BindingTarget == BindingTarget.Device ? "UIKit" : "AppKit"));
			if (string.IsNullOrEmpty (Namespace)) {
				tree.Members.AddRange (list);
			} else {
				var ns = new NamespaceDeclaration (Namespace);
				ns.Members.AddRange (list);
				tree.Members.Add (ns);
			}

			foreach (var massager in massagers.Where (m => selected.Contains (m.Name)))
				tree.AcceptVisitor (massager.Create ());
			RecordVerifies (tree);
			return tree;
		}

		/// <summary>
		/// The default massagers with MassagerActions applied; an unknown name is an ArgumentException.
		/// </summary>
		HashSet<string> SelectedMassagers ()
		{
			var selected = new HashSet<string> (massagers.Where (m => m.IsDefault).Select (m => m.Name));
			foreach (var action in MassagerActions) {
				var name = action.Name ?? "";
				if (name.EndsWith ("Massager", StringComparison.OrdinalIgnoreCase))
					name = name.Substring (0, name.Length - "Massager".Length);
				var known = massagers.FirstOrDefault (m => string.Equals (m.Name, name, StringComparison.OrdinalIgnoreCase)).Name;
				if (known == null)
					throw new ArgumentException ($"unknown massager '{action.Name}' (known massagers: {string.Join (", ", MassagerNames)})");
				if (action.Action == MassagerAction.Include)
					selected.Add (known);
				else
					selected.Remove (known);
			}
			return selected;
		}

		/// <summary>
		/// A [Verify] on a type counts for each of its members, one on a member for the member.
		/// </summary>
		void RecordVerifies (SyntaxTree tree)
		{
			foreach (var entity in tree.Descendants.OfType<EntityDeclaration> ()) {
				foreach (var attribute in entity.Attributes.SelectMany (s => s.Attributes).Where (a => BindingAttributes.Is (a, "Verify"))) {
					if (!Enum.TryParse<VerifyHint> ((attribute.Arguments.FirstOrDefault () as IdentifierExpression)?.Identifier, out var hint))
						continue;
					if (!Verifies.TryGetValue (hint, out var usages))
						Verifies [hint] = usages = new List<string> ();
					if (entity is TypeDeclaration type && type.Members.Count > 0)
						usages.AddRange (type.Members.Select (m => type.Name + "." + m.Name));
					else
						usages.Add (entity.Parent is TypeDeclaration parent ? parent.Name + "." + entity.Name : entity.Name);
				}
			}
		}
	}
}
