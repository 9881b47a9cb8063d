using System;
using System.Linq;

using ICSharpCode.NRefactory.CSharp;

using Sharpie.Bind.Attributes;

namespace Sharpie.Bind.Massagers
{
	/// <summary>
	/// Off by default (-massage +ProtocolModel): makes the delegate and data source protocols
	/// ([Protocol] interfaces named *Delegate or *DataSource) models, [Model] with
	/// [BaseType (typeof (NSObject))], so the generator makes classes that can be subclassed.
	/// </summary>
	public class ProtocolModelMassager : DepthFirstAstVisitor
	{
		public override void VisitTypeDeclaration (TypeDeclaration node)
		{
			if (BindingAttributes.Find (node, "Protocol") == null || BindingAttributes.Find (node, "Model") != null ||
				!(node.Name.EndsWith ("Delegate", StringComparison.Ordinal) || node.Name.EndsWith ("DataSource", StringComparison.Ordinal)))
				return;
			node.Attributes.Add (BindingAttributes.Create ("Foundation.Model"));
			if (BindingAttributes.Find (node, "BaseType") == null)
				node.Attributes.Add (BindingAttributes.Create ("BaseType", AstType.Create ("Foundation.NSObject")));
		}
	}
}
