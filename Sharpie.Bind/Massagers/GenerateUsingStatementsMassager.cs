using System;
using System.Collections.Generic;
using System.Linq;

using ICSharpCode.NRefactory.CSharp;

namespace Sharpie.Bind.Massagers
{
	// Qualified type names become usings plus short names (System.IntPtr: using System; IntPtr),
	// with no using for the tree's own namespace or one enclosing it. The usings, with those
	// already there, go on top: System ones first, then in ordinal order.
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
			foreach (var ns in usings.OrderBy (u => u == "System" || u.StartsWith ("System.", StringComparison.Ordinal) ? 0 : 1).ThenBy (u => u, StringComparer.Ordinal))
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

		internal static void Replace<T> (T node, T replacement) where T : AstNode
		{
			node.Parent.InsertChildBefore (node, replacement, (Role<T>) node.Role);
			node.Remove ();
		}

		// The dotted name of a namespace-like target (no type arguments), else null.
		static string Qualifier (AstType target) => target switch {
			SimpleType { TypeArguments.Count: 0 } simple => simple.Identifier,
			MemberType { TypeArguments.Count: 0 } member => Qualifier (member.Target) is string left ? left + "." + member.MemberName : null,
			_ => null
		};
	}
}
