using System;
using System.Linq;

using ICSharpCode.NRefactory.CSharp;

using Attribute = ICSharpCode.NRefactory.CSharp.Attribute;

namespace Sharpie.Bind.Attributes
{
	/// <summary>
	/// The hints of the [Verify] attributes: what a binder inferred and a person should check.
	/// </summary>
	public enum VerifyHint
	{
		MethodToProperty,
		StronglyTypedNSArray,
		ConstantsInterfaceAssociation,
		PlatformInvoke
	}

	/// <summary>
	/// Builds the attributes of the binding generator's attribute language. Names are qualified by
	/// the namespace that declares them (Export is Foundation.Export); GenerateUsingStatementsMassager
	/// later turns those into usings and short names. The generator-only attributes (BaseType,
	/// Static, Abstract, NullAllowed, Category) live in no namespace.
	/// </summary>
	public static class BindingAttributes
	{
		/// <summary>
		/// A section with one attribute. Arguments: a string or number becomes a literal, an AstType
		/// becomes typeof (T), a VerifyHint becomes its bare name, an Expression stays as is.
		/// </summary>
		public static AttributeSection Create (string qualifiedName, params object [] arguments)
		{
			var attribute = new Attribute { Type = AstType.Create (qualifiedName) };
			foreach (var argument in arguments)
				attribute.Arguments.Add (Argument (argument));
			return new AttributeSection (attribute);
		}

		public static Expression Argument (object value)
		{
			switch (value) {
			case Expression expression:
				return expression;
			case AstType type:
				return new TypeOfExpression (type);
			case VerifyHint hint:
				return new IdentifierExpression (hint.ToString ());
			default:
				return new PrimitiveExpression (value);
			}
		}

		/// <summary>
		/// Type.Member, e.g. ObjCRuntime.ArgumentSemantic.Copy.
		/// </summary>
		public static Expression Member (string qualifiedType, string member)
		{
			return new MemberReferenceExpression (new TypeReferenceExpression (AstType.Create (qualifiedType)), member);
		}

		public static AttributeSection Verify (VerifyHint hint)
		{
			return Create ("ObjCRuntime.Verify", hint);
		}

		/// <summary>
		/// Whether the attribute is the one named, by its short or qualified name.
		/// </summary>
		public static bool Is (Attribute attribute, string name)
		{
			var type = attribute.Type;
			var typeName = type is MemberType member ? member.MemberName : (type as SimpleType)?.Identifier;
			return typeName == name || typeName == name + "Attribute";
		}

		public static Attribute Find (EntityDeclaration entity, string name)
		{
			return entity.Attributes.SelectMany (s => s.Attributes).FirstOrDefault (a => Is (a, name));
		}
	}
}
