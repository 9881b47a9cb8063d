/*
 * Builds and inspects NRefactory attribute syntax for generated bindings. Create turns each
 * argument into an expression chosen by its runtime type, and Is and Find match an attribute by
 * its last name segment, with or without the Attribute suffix.
 */
using System.Linq;

using ICSharpCode.NRefactory.CSharp;

using Attribute = ICSharpCode.NRefactory.CSharp.Attribute;

namespace Sharpie.Bind.Attributes
{
	public enum VerifyHint
	{
		MethodToProperty,
		StronglyTypedNSArray,
		ConstantsInterfaceAssociation,
		PlatformInvoke
	}

	// Names are namespace-qualified (Foundation.Export) for GenerateUsingStatementsMassager;
	// the generator-only ones (BaseType, Static, Abstract, NullAllowed, Category) have none.
	static class BindingAttributes
	{
		public static AttributeSection Create (string qualifiedName, params object [] arguments)
		{
			var attribute = new Attribute { Type = AstType.Create (qualifiedName) };
			foreach (var argument in arguments)
				attribute.Arguments.Add (argument switch {
					Expression expression => expression,
					AstType type => new TypeOfExpression (type),
					VerifyHint hint => new IdentifierExpression (hint.ToString ()),
					_ => new PrimitiveExpression (argument)
				});
			return new AttributeSection (attribute);
		}

		public static Expression Member (string qualifiedType, string member) => new MemberReferenceExpression (new TypeReferenceExpression (AstType.Create (qualifiedType)), member);

		public static AttributeSection Verify (VerifyHint hint) => Create ("ObjCRuntime.Verify", hint);

		public static bool Is (Attribute attribute, string name)
		{
			var type = attribute.Type;
			var typeName = type is MemberType member ? member.MemberName : (type as SimpleType)?.Identifier;
			// "Export" matches Export, ExportAttribute and Foundation.Export.
			return typeName == name || typeName == name + "Attribute";
		}

		/// <summary>
		/// Returns the first match across all attribute sections, or null when there is none.
		/// </summary>
		public static Attribute Find (EntityDeclaration entity, string name) => entity.Attributes.SelectMany (s => s.Attributes).FirstOrDefault (a => Is (a, name));
	}
}
