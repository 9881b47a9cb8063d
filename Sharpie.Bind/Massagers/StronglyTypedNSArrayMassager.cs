using System;
using System.Linq;

using ICSharpCode.NRefactory.CSharp;

using Sharpie.Bind.Attributes;

namespace Sharpie.Bind.Massagers
{
	/// <summary>
	/// Binds an NSArray of unknown element type (a plain NSArray, not NSArray&lt;T&gt;, in a
	/// return, property or parameter type) as NSObject [] with [Verify (StronglyTypedNSArray)].
	/// </summary>
	public class StronglyTypedNSArrayMassager : DepthFirstAstVisitor
	{
		public override void VisitMethodDeclaration (MethodDeclaration node) => Massage (node, node.Parameters);

		public override void VisitPropertyDeclaration (PropertyDeclaration node) => Massage (node, null);

		public override void VisitDelegateDeclaration (DelegateDeclaration node) => Massage (node, node.Parameters);

		static void Massage (EntityDeclaration entity, AstNodeCollection<ParameterDeclaration> parameters)
		{
			var found = Replace (entity.ReturnType);
			foreach (var parameter in parameters ?? Enumerable.Empty<ParameterDeclaration> ())
				found |= Replace (parameter.Type);
			if (found)
				entity.Attributes.Add (BindingAttributes.Verify (VerifyHint.StronglyTypedNSArray));
		}

		static bool Replace (AstType type)
		{
			var isNSArray = type is MemberType member && member.MemberName == "NSArray" && member.TypeArguments.Count == 0 ||
				type is SimpleType simple && simple.Identifier == "NSArray" && simple.TypeArguments.Count == 0;
			if (isNSArray)
				GenerateUsingStatementsMassager.Replace<AstType> (type, AstType.Create ("Foundation.NSObject").MakeArrayType ());
			return isNSArray;
		}
	}
}
