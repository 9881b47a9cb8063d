/*
 * Rewrites bare NSArray types in method, property and delegate signatures to NSObject [], adding
 * one Verify attribute per member that changed. Replace matches NSArray whether it is qualified or
 * short, so it works before or after usings are generated. NSArray<T> already became T [] in
 * TypeMapper.MapObject.
 */
using System.Collections.Generic;
using System.Linq;

using ICSharpCode.NRefactory.CSharp;

using Sharpie.Bind.Attributes;

namespace Sharpie.Bind.Massagers
{
	// A plain NSArray (not NSArray<T>) returned, in a property or a parameter becomes NSObject []
	// with [Verify (StronglyTypedNSArray)].
	class StronglyTypedNSArrayMassager : DepthFirstAstVisitor
	{
		public override void VisitMethodDeclaration (MethodDeclaration node) => Massage (node, node.Parameters);

		public override void VisitPropertyDeclaration (PropertyDeclaration node) => Massage (node, Enumerable.Empty<ParameterDeclaration> ());

		public override void VisitDelegateDeclaration (DelegateDeclaration node) => Massage (node, node.Parameters);

		static void Massage (EntityDeclaration entity, IEnumerable<ParameterDeclaration> parameters)
		{
			var found = Replace (entity.ReturnType);
			foreach (var parameter in parameters)
				found |= Replace (parameter.Type);
			if (found)
				entity.Attributes.Add (BindingAttributes.Verify (VerifyHint.StronglyTypedNSArray));
		}

		static bool Replace (AstType type)
		{
			var isNSArray = type is MemberType { MemberName: "NSArray", TypeArguments.Count: 0 } or SimpleType { Identifier: "NSArray", TypeArguments.Count: 0 };
			if (isNSArray)
				GenerateUsingStatementsMassager.Replace<AstType> (type, AstType.Create ("Foundation.NSObject").MakeArrayType ());
			return isNSArray;
		}
	}
}
