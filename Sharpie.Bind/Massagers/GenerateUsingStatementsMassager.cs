using System;
using System.Collections.Generic;
using System.Linq;

using ICSharpCode.NRefactory.CSharp;

namespace Sharpie.Bind.Massagers
{
	/// <summary>
	/// Turns the namespace-qualified type names of a tree into using directives plus short names:
	/// System.IntPtr becomes `using System;` and IntPtr. A type of the tree's own namespace (or
	/// of one enclosing it) needs no using. The usings, with those already there, go to the top
	/// of the tree, System ones first, then in ordinal order.
	/// </summary>
	public class GenerateUsingStatementsMassager : DepthFirstAstVisitor
	{
		readonly HashSet<string> usings = new HashSet<string> ();
		List<string> treeNamespaces = new List<string> ();

		public override void VisitSyntaxTree (SyntaxTree node)
		{
			usings.Clear ();
			treeNamespaces = node.Descendants.OfType<NamespaceDeclaration> ().Select (n => n.Name).ToList ();
			foreach (var existing in node.Members.OfType<UsingDeclaration> ().ToList ()) {
				usings.Add (existing.Namespace);
				existing.Remove ();
			}

			base.VisitSyntaxTree (node);

			var first = node.Members.FirstOrDefault ();
			var ordered = usings.OrderBy (u => u == "System" || u.StartsWith ("System.", StringComparison.Ordinal) ? 0 : 1)
				.ThenBy (u => u, StringComparer.Ordinal);
			foreach (var ns in ordered)
				node.Members.InsertBefore (first, new UsingDeclaration (ns));
		}

		public override void VisitMemberType (MemberType node)
		{
			var ns = Qualifier (node.Target);
			if (ns == null) {
				base.VisitMemberType (node);
				return;
			}

			var shortType = new SimpleType (node.MemberName);
			foreach (var argument in node.TypeArguments.ToList ()) {
				argument.Remove ();
				shortType.TypeArguments.Add (argument);
			}
			Replace<AstType> (node, shortType);
			foreach (var argument in shortType.TypeArguments)
				argument.AcceptVisitor (this);

			if (!treeNamespaces.Any (t => t == ns || t.StartsWith (ns + ".", StringComparison.Ordinal)))
				usings.Add (ns);
		}

		/// <summary>
		/// Puts replacement in node's place (same parent and role).
		/// </summary>
		internal static void Replace<T> (T node, T replacement) where T : AstNode
		{
			node.Parent.InsertChildBefore (node, replacement, (Role<T>) node.Role);
			node.Remove ();
		}

		/// <summary>
		/// The dotted name of a namespace-like target (no type arguments), else null.
		/// </summary>
		static string Qualifier (AstType target)
		{
			switch (target) {
			case SimpleType simple when simple.TypeArguments.Count == 0:
				return simple.Identifier;
			case MemberType member when member.TypeArguments.Count == 0:
				var left = Qualifier (member.Target);
				return left == null ? null : left + "." + member.MemberName;
			default:
				return null;
			}
		}
	}
}
