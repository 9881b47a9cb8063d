/*
 * Walks the generated interfaces and replaces each getter-like method, recognised by its Export
 * selector, with a get-only property. The property takes over the method's comments and
 * attributes. A method whose name is already used by a property is left as a method.
 */
using System;
using System.Linq;

using ICSharpCode.NRefactory.CSharp;

using Sharpie.Bind.Attributes;

namespace Sharpie.Bind.Massagers
{
	// A getter-like method (no arguments, returns a value) becomes a get-only property with
	// [Verify (MethodToProperty)], unless its selector follows an ownership convention.
	class MethodToPropertyMassager : DepthFirstAstVisitor
	{
		/// <summary>
		/// A prefix counts only when it is followed by the end or an uppercase letter, so "newItem"
		/// is excluded but "newsFeed" is not.
		/// </summary>
		static readonly string [] excludedPrefixes = { "init", "new", "copy", "mutableCopy", "alloc", "retain", "release", "autorelease", "dealloc" };

		public override void VisitTypeDeclaration (TypeDeclaration node)
		{
			if (node.ClassType != ClassType.Interface)
				return;
			// The list is snapshotted because Replace changes Members while the loop runs.
			foreach (var method in node.Members.OfType<MethodDeclaration> ().Where (IsGetter).ToList ()) {
				if (!node.Members.Any (m => m is PropertyDeclaration && m.Name == method.Name))
					GenerateUsingStatementsMassager.Replace<EntityDeclaration> (method, ToProperty (method));
			}
		}

		static bool IsGetter (MethodDeclaration method)
		{
			var selector = (BindingAttributes.Find (method, "Export")?.Arguments.FirstOrDefault () as PrimitiveExpression)?.Value as string;
			return selector != null && !selector.Contains (':') && method.Parameters.Count == 0 && !(method.ReturnType is PrimitiveType { Keyword: "void" }) &&
				!excludedPrefixes.Any (p => selector.StartsWith (p, StringComparison.Ordinal) && (selector.Length == p.Length || char.IsUpper (selector [p.Length])));
		}

		static PropertyDeclaration ToProperty (MethodDeclaration method)
		{
			var property = new PropertyDeclaration {
				Name = method.Name,
				Modifiers = method.Modifiers,
				ReturnType = method.ReturnType.Clone (),
				Getter = new Accessor ()
			};
			foreach (var comment in method.GetChildrenByRole (Roles.Comment).ToList ()) {
				comment.Remove ();
				property.AddChild (comment, Roles.Comment);
			}
			foreach (var section in method.Attributes.ToList ()) {
				section.Remove ();
				// [return: NullAllowed] on the method becomes plain [NullAllowed] on the property.
				if (section.AttributeTarget == "return")
					section.AttributeTarget = null;
				property.Attributes.Add (section);
			}
			property.Attributes.Add (BindingAttributes.Verify (VerifyHint.MethodToProperty));
			return property;
		}
	}
}
