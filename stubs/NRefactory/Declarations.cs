// Stand-in replacement of ICSharpCode.NRefactory for Sharpie (written from its callers).
using System;

namespace ICSharpCode.NRefactory.CSharp
{
	// In printing order.
	[Flags]
	public enum Modifiers
	{
		None = 0,
		Public = 1,
		Protected = 2,
		Private = 4,
		Internal = 8,
		New = 16,
		Unsafe = 32,
		Abstract = 64,
		Virtual = 128,
		Sealed = 256,
		Static = 512,
		Override = 1024,
		Readonly = 2048,
		Volatile = 4096,
		Extern = 8192,
		Partial = 16384,
		Const = 32768,
		Async = 65536,
		VisibilityMask = Private | Internal | Protected | Public,
	}

	public enum ClassType
	{
		Class,
		Interface,
		Struct,
		Enum,
	}

	public abstract class EntityDeclaration : AstNode
	{
		public string Name { get; set; }
		public Modifiers Modifiers { get; set; }
		public AstNodeCollection<AttributeSection> Attributes => GetChildrenByRole (Roles.AttributeSection);

		public AstType ReturnType { get => GetChildByRole (Roles.Type); set => SetChildByRole (Roles.Type, value); }
	}

	public class TypeDeclaration : EntityDeclaration
	{
		public ClassType ClassType { get; set; }
		public AstNodeCollection<AstType> BaseTypes => GetChildrenByRole (Roles.BaseType);
		public AstNodeCollection<EntityDeclaration> Members => GetChildrenByRole (Roles.TypeMember);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitTypeDeclaration (this);
	}

	public class AttributeSection : AstNode
	{
		public string AttributeTarget { get; set; }
		public AstNodeCollection<Attribute> Attributes => GetChildrenByRole (Roles.Attribute);

		public AttributeSection (Attribute attr)
		{
			Attributes.Add (attr);
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitAttributeSection (this);
	}

	public class Attribute : AstNode
	{
		public AstType Type { get => GetChildByRole (Roles.Type); set => SetChildByRole (Roles.Type, value); }

		public AstNodeCollection<Expression> Arguments => GetChildrenByRole (Roles.Argument);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitAttribute (this);
	}

	public class EnumMemberDeclaration : EntityDeclaration
	{
		public Expression Initializer { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitEnumMemberDeclaration (this);
	}

	public class MethodDeclaration : EntityDeclaration
	{
		public AstNodeCollection<ParameterDeclaration> Parameters => GetChildrenByRole (Roles.Parameter);

		// Null (the default) prints `;`, as for interface and extern methods.
		public BlockStatement Body { get => GetChildByRole (Roles.Body); set => SetChildByRole (Roles.Body, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitMethodDeclaration (this);
	}

	public class PropertyDeclaration : EntityDeclaration
	{
		public Accessor Getter { get => GetChildByRole (Roles.Getter); set => SetChildByRole (Roles.Getter, value); }

		public Accessor Setter { get => GetChildByRole (Roles.Setter); set => SetChildByRole (Roles.Setter, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitPropertyDeclaration (this);
	}

	public class Accessor : EntityDeclaration
	{
		// Null (the default) prints `get;` / `set;`.
		public BlockStatement Body { get => GetChildByRole (Roles.Body); set => SetChildByRole (Roles.Body, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitAccessor (this);
	}

	public class ConstructorDeclaration : EntityDeclaration
	{
		public AstNodeCollection<ParameterDeclaration> Parameters => GetChildrenByRole (Roles.Parameter);

		public ConstructorInitializer Initializer { get => GetChildByRole (Roles.Initializer); set => SetChildByRole (Roles.Initializer, value); }

		public BlockStatement Body { get => GetChildByRole (Roles.Body); set => SetChildByRole (Roles.Body, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitConstructorDeclaration (this);
	}

	// `: base (Arguments)`.
	public class ConstructorInitializer : AstNode
	{
		public AstNodeCollection<Expression> Arguments => GetChildrenByRole (Roles.Argument);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitConstructorInitializer (this);
	}

	/// <summary>
	/// Only None and Out exist here; NRefactory's ParameterModifier also has Ref, Params and This.
	/// </summary>
	public enum ParameterModifier
	{
		None,
		Out,
	}

	public class ParameterDeclaration : AstNode
	{
		/// <summary>
		/// Name and ParameterModifier have no setters here, unlike NRefactory, so both are fixed by
		/// the constructor.
		/// </summary>
		public string Name { get; }
		public ParameterModifier ParameterModifier { get; }
		public AstType Type => GetChildByRole (Roles.Type);
		public AstNodeCollection<AttributeSection> Attributes => GetChildrenByRole (Roles.AttributeSection);

		public ParameterDeclaration (AstType type, string name, ParameterModifier modifier = ParameterModifier.None)
		{
			AddChild (type, Roles.Type);
			Name = name;
			ParameterModifier = modifier;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitParameterDeclaration (this);
	}

	public class FieldDeclaration : EntityDeclaration
	{
		public AstNodeCollection<VariableInitializer> Variables => GetChildrenByRole (Roles.Variable);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitFieldDeclaration (this);
	}

	public class VariableInitializer (string name) : AstNode
	{
		public string Name { get; } = name;

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitVariableInitializer (this);
	}

	public class DelegateDeclaration : EntityDeclaration
	{
		public AstNodeCollection<ParameterDeclaration> Parameters => GetChildrenByRole (Roles.Parameter);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitDelegateDeclaration (this);
	}
}
