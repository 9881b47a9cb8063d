// Stand-in replacement of ICSharpCode.NRefactory for Sharpie (written from its callers).
using System;
using System.Collections.Generic;

namespace ICSharpCode.NRefactory.CSharp
{
	[Flags]
	public enum Modifiers
	{
		None = 0,
		Private = 0x0001,
		Internal = 0x0002,
		Protected = 0x0004,
		Public = 0x0008,
		Abstract = 0x0010,
		Virtual = 0x0020,
		Sealed = 0x0040,
		Static = 0x0080,
		Override = 0x0100,
		Readonly = 0x0200,
		Const = 0x0400,
		New = 0x0800,
		Partial = 0x1000,
		Extern = 0x2000,
		Volatile = 0x4000,
		Unsafe = 0x8000,
		Async = 0x10000,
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
		public static readonly Role<AttributeSection> AttributeRole = Roles.AttributeSection;

		public string Name { get; set; }
		public Modifiers Modifiers { get; set; }
		public AstNodeCollection<AttributeSection> Attributes => GetChildrenByRole (AttributeRole);

		public virtual AstType ReturnType { get => GetChildByRole (Roles.Type); set => SetChildByRole (Roles.Type, value); }

		public bool HasModifier (Modifiers mod) => (Modifiers & mod) == mod;
	}

	public class TypeDeclaration : EntityDeclaration
	{
		public ClassType ClassType { get; set; }
		public AstNodeCollection<AstType> BaseTypes => GetChildrenByRole (Roles.BaseType);
		public AstNodeCollection<EntityDeclaration> Members => GetChildrenByRole (Roles.TypeMemberRole);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitTypeDeclaration (this);
	}

	public class AttributeSection : AstNode
	{
		public string AttributeTarget { get; set; }
		public AstNodeCollection<Attribute> Attributes => GetChildrenByRole (Roles.Attribute);

		public AttributeSection ()
		{
		}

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

		// Null (the default) prints `;`, as for interface, abstract and extern methods.
		public BlockStatement Body { get => GetChildByRole (Roles.Body); set => SetChildByRole (Roles.Body, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitMethodDeclaration (this);
	}

	public class PropertyDeclaration : EntityDeclaration
	{
		public static readonly Role<Accessor> GetterRole = new Role<Accessor> ("Getter");
		public static readonly Role<Accessor> SetterRole = new Role<Accessor> ("Setter");

		public Accessor Getter { get => GetChildByRole (GetterRole); set => SetChildByRole (GetterRole, value); }

		public Accessor Setter { get => GetChildByRole (SetterRole); set => SetChildByRole (SetterRole, value); }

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
		public static readonly Role<ConstructorInitializer> InitializerRole = new Role<ConstructorInitializer> ("Initializer");

		public AstNodeCollection<ParameterDeclaration> Parameters => GetChildrenByRole (Roles.Parameter);

		public ConstructorInitializer Initializer { get => GetChildByRole (InitializerRole); set => SetChildByRole (InitializerRole, value); }

		public BlockStatement Body { get => GetChildByRole (Roles.Body); set => SetChildByRole (Roles.Body, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitConstructorDeclaration (this);
	}

	public enum ConstructorInitializerType
	{
		Base,
		This,
	}

	public class ConstructorInitializer : AstNode
	{
		public ConstructorInitializerType ConstructorInitializerType { get; set; }
		public AstNodeCollection<Expression> Arguments => GetChildrenByRole (Roles.Argument);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitConstructorInitializer (this);
	}

	public enum ParameterModifier
	{
		None,
		Ref,
		Out,
		Params,
		This,
	}

	public class ParameterDeclaration : AstNode
	{
		public string Name { get; set; }
		public ParameterModifier ParameterModifier { get; set; }
		public AstNodeCollection<AttributeSection> Attributes => GetChildrenByRole (Roles.AttributeSection);

		public AstType Type { get => GetChildByRole (Roles.Type); set => SetChildByRole (Roles.Type, value); }

		public Expression DefaultExpression { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public ParameterDeclaration ()
		{
		}

		public ParameterDeclaration (AstType type, string name, ParameterModifier modifier = ParameterModifier.None)
		{
			Type = type;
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

	public class VariableInitializer : AstNode
	{
		public string Name { get; set; }

		public Expression Initializer { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public VariableInitializer ()
		{
		}

		public VariableInitializer (string name, Expression initializer = null)
		{
			Name = name;
			Initializer = initializer;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitVariableInitializer (this);
	}

	public class DelegateDeclaration : EntityDeclaration
	{
		public AstNodeCollection<ParameterDeclaration> Parameters => GetChildrenByRole (Roles.Parameter);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitDelegateDeclaration (this);
	}
}
