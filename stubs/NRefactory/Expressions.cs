// Stand-in replacement of ICSharpCode.NRefactory for Sharpie (written from its callers).
using System.Collections.Generic;

namespace ICSharpCode.NRefactory.CSharp
{
	public abstract class Expression : AstNode
	{
	}

	public class InvocationExpression : Expression
	{
		/// <summary>
		/// No setter here, unlike NRefactory, so Target is fixed when the invocation is built.
		/// </summary>
		public Expression Target => GetChildByRole (Roles.Expression);
		public AstNodeCollection<Expression> Arguments => GetChildrenByRole (Roles.Argument);

		public InvocationExpression (Expression target, params IEnumerable<Expression> arguments)
		{
			AddChild (target, Roles.Expression);
			Arguments.AddRange (arguments);
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitInvocationExpression (this);
	}

	public class MemberReferenceExpression : Expression
	{
		public string MemberName { get; }
		public Expression Target => GetChildByRole (Roles.Expression);

		public MemberReferenceExpression (Expression target, string memberName)
		{
			AddChild (target, Roles.Expression);
			MemberName = memberName;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitMemberReferenceExpression (this);
	}

	public class IdentifierExpression (string identifier) : Expression
	{
		public string Identifier { get; } = identifier;

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitIdentifierExpression (this);
	}

	public class TypeReferenceExpression : Expression
	{
		public AstType Type => GetChildByRole (Roles.Type);

		public TypeReferenceExpression (AstType type)
		{
			AddChild (type, Roles.Type);
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitTypeReferenceExpression (this);
	}

	public class CastExpression : Expression
	{
		public AstType Type => GetChildByRole (Roles.Type);
		public Expression Expression => GetChildByRole (Roles.Expression);

		public CastExpression (AstType castToType, Expression expression)
		{
			AddChild (castToType, Roles.Type);
			AddChild (expression, Roles.Expression);
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitCastExpression (this);
	}

	public class ThisReferenceExpression : Expression
	{
		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitThisReferenceExpression (this);
	}

	public class PrimitiveExpression (object value) : Expression
	{
		public object Value { get; } = value;

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitPrimitiveExpression (this);
	}

	public class TypeOfExpression : Expression
	{
		public AstType Type => GetChildByRole (Roles.Type);

		public TypeOfExpression (AstType type)
		{
			AddChild (type, Roles.Type);
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitTypeOfExpression (this);
	}
}
