// Stand-in replacement of ICSharpCode.NRefactory for Sharpie (written from its callers).
using System;
using System.Collections.Generic;

namespace ICSharpCode.NRefactory.CSharp
{
	public abstract class Expression : AstNode
	{
		public new Expression Clone () => (Expression)base.Clone ();

		public override string ToString () => GetText ();
	}

	public class InvocationExpression : Expression
	{
		public AstNodeCollection<Expression> Arguments => GetChildrenByRole (Roles.Argument);

		public Expression Target { get => GetChildByRole (Roles.TargetExpression); set => SetChildByRole (Roles.TargetExpression, value); }

		public InvocationExpression ()
		{
		}

		public InvocationExpression (Expression target, IEnumerable<Expression> arguments)
		{
			Target = target;
			if (arguments != null)
				Arguments.AddRange (arguments);
		}

		public InvocationExpression (Expression target, params Expression [] arguments) : this (target, (IEnumerable<Expression>)arguments)
		{
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitInvocationExpression (this);
	}

	public class MemberReferenceExpression : Expression
	{
		public string MemberName { get; set; }

		public Expression Target { get => GetChildByRole (Roles.TargetExpression); set => SetChildByRole (Roles.TargetExpression, value); }

		public MemberReferenceExpression ()
		{
		}

		public MemberReferenceExpression (Expression target, string memberName)
		{
			Target = target;
			MemberName = memberName;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitMemberReferenceExpression (this);
	}

	public class IdentifierExpression : Expression
	{
		public string Identifier { get; set; }

		public IdentifierExpression ()
		{
		}

		public IdentifierExpression (string identifier)
		{
			Identifier = identifier;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitIdentifierExpression (this);
	}

	public class TypeReferenceExpression : Expression
	{
		public AstType Type { get => GetChildByRole (Roles.Type); set => SetChildByRole (Roles.Type, value); }

		public TypeReferenceExpression ()
		{
		}

		public TypeReferenceExpression (AstType type)
		{
			Type = type;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitTypeReferenceExpression (this);
	}

	public class CastExpression : Expression
	{
		public AstType Type { get => GetChildByRole (Roles.Type); set => SetChildByRole (Roles.Type, value); }

		public Expression Expression { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public CastExpression ()
		{
		}

		public CastExpression (AstType castToType, Expression expression)
		{
			Type = castToType;
			Expression = expression;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitCastExpression (this);
	}

	public class ThisReferenceExpression : Expression
	{
		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitThisReferenceExpression (this);
	}

	// Value null prints `null`. A non-empty LiteralValue is printed as is (e.g. "0x10").
	public class PrimitiveExpression : Expression
	{
		public object Value { get; set; }
		public string LiteralValue { get; set; }

		public PrimitiveExpression (object value)
		{
			Value = value;
		}

		public PrimitiveExpression (object value, string literalValue)
		{
			Value = value;
			LiteralValue = literalValue;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitPrimitiveExpression (this);
	}

	public class TypeOfExpression : Expression
	{
		public AstType Type { get => GetChildByRole (Roles.Type); set => SetChildByRole (Roles.Type, value); }

		public TypeOfExpression ()
		{
		}

		public TypeOfExpression (AstType type)
		{
			Type = type;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitTypeOfExpression (this);
	}

	public enum BinaryOperatorType
	{
		BitwiseAnd,
		BitwiseOr,
		ConditionalAnd,
		ConditionalOr,
		ExclusiveOr,
		GreaterThan,
		GreaterThanOrEqual,
		Equality,
		InEquality,
		LessThan,
		LessThanOrEqual,
		Add,
		Subtract,
		Multiply,
		Divide,
		Modulus,
		ShiftLeft,
		ShiftRight,
		NullCoalescing,
	}

	public class BinaryOperatorExpression : Expression
	{
		public BinaryOperatorType Operator { get; set; }

		public Expression Left { get => GetChildByRole (Roles.Left); set => SetChildByRole (Roles.Left, value); }

		public Expression Right { get => GetChildByRole (Roles.Right); set => SetChildByRole (Roles.Right, value); }

		public BinaryOperatorExpression ()
		{
		}

		public BinaryOperatorExpression (Expression left, BinaryOperatorType op, Expression right)
		{
			Left = left;
			Operator = op;
			Right = right;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitBinaryOperatorExpression (this);
	}

	public enum UnaryOperatorType
	{
		Not,
		BitNot,
		Minus,
		Plus,
		Increment,
		Decrement,
		PostIncrement,
		PostDecrement,
		Dereference,
		AddressOf,
	}

	public class UnaryOperatorExpression : Expression
	{
		public UnaryOperatorType Operator { get; set; }

		public Expression Expression { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public UnaryOperatorExpression ()
		{
		}

		public UnaryOperatorExpression (UnaryOperatorType op, Expression expression)
		{
			Operator = op;
			Expression = expression;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitUnaryOperatorExpression (this);
	}

	// `Name = value` in an attribute's argument list, `Name: value` elsewhere.
	public class NamedArgumentExpression : Expression
	{
		public string Name { get; set; }

		public Expression Expression { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public NamedArgumentExpression ()
		{
		}

		public NamedArgumentExpression (string name, Expression arg)
		{
			Name = name;
			Expression = arg;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitNamedArgumentExpression (this);
	}

	// Always `Name = value`.
	public class NamedExpression : Expression
	{
		public string Name { get; set; }

		public Expression Expression { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public NamedExpression ()
		{
		}

		public NamedExpression (string name, Expression expression)
		{
			Name = name;
			Expression = expression;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitNamedExpression (this);
	}

	// Plain assignment only: `Left = Right`.
	public class AssignmentExpression : Expression
	{
		public Expression Left { get => GetChildByRole (Roles.Left); set => SetChildByRole (Roles.Left, value); }

		public Expression Right { get => GetChildByRole (Roles.Right); set => SetChildByRole (Roles.Right, value); }

		public AssignmentExpression ()
		{
		}

		public AssignmentExpression (Expression left, Expression right)
		{
			Left = left;
			Right = right;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitAssignmentExpression (this);
	}
}
