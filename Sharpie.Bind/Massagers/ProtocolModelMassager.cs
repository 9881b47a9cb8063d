/*
 * Marks [Protocol] interfaces whose names end in Delegate or DataSource as [Foundation.Model], and
 * gives them an NSObject BaseType when they have none. Interfaces that are already [Model] are
 * left unchanged.
 */
using System;

using ICSharpCode.NRefactory.CSharp;

using static Sharpie.Bind.Attributes.BindingAttributes;

namespace Sharpie.Bind.Massagers
{
	// [Protocol] interfaces named *Delegate or *DataSource become [Model]s.
	class ProtocolModelMassager : DepthFirstAstVisitor
	{
		public override void VisitTypeDeclaration (TypeDeclaration node)
		{
			if (Find (node, "Protocol") == null || Find (node, "Model") != null ||
				!(node.Name.EndsWith ("Delegate", StringComparison.Ordinal) || node.Name.EndsWith ("DataSource", StringComparison.Ordinal)))
				return;
			node.Attributes.Add (Create ("Foundation.Model"));
			if (Find (node, "BaseType") == null)
				node.Attributes.Add (Create ("BaseType", AstType.Create ("Foundation.NSObject")));
		}
	}
}
