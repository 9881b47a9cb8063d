// Stand-in replacement of ICSharpCode.NRefactory for Sharpie (written from its callers).
using System.Collections;
using System.Collections.Generic;

namespace ICSharpCode.NRefactory.CSharp
{
	public abstract class Statement : AstNode
	{
		// Lets an expression be added as a statement.
		public static implicit operator Statement (Expression expression)
		{
			return expression == null ? null : new ExpressionStatement (expression);
		}
	}

	public class BlockStatement : Statement, IEnumerable<Statement>
	{
		public AstNodeCollection<Statement> Statements => GetChildrenByRole (Roles.Statement);

		public void Add (Statement statement) => Statements.Add (statement);

		public IEnumerator<Statement> GetEnumerator () => Statements.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitBlockStatement (this);
	}

	public class ExpressionStatement : Statement
	{
		public Expression Expression => GetChildByRole (Roles.Expression);

		public ExpressionStatement (Expression expression)
		{
			AddChild (expression, Roles.Expression);
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitExpressionStatement (this);
	}

	public class ReturnStatement : Statement
	{
		public Expression Expression => GetChildByRole (Roles.Expression);

		/// <summary>
		/// NRefactory also has a parameterless ReturnStatement and a setter for Expression; here
		/// the value is fixed at construction.
		/// </summary>
		public ReturnStatement (Expression returnExpression)
		{
			AddChild (returnExpression, Roles.Expression);
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitReturnStatement (this);
	}

	public class BreakStatement : Statement
	{
		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitBreakStatement (this);
	}

	public class SwitchStatement : Statement
	{
		public AstNodeCollection<SwitchSection> SwitchSections => GetChildrenByRole (Roles.SwitchSection);

		public Expression Expression { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitSwitchStatement (this);
	}

	public class SwitchSection : AstNode
	{
		public AstNodeCollection<CaseLabel> CaseLabels => GetChildrenByRole (Roles.CaseLabel);
		public AstNodeCollection<Statement> Statements => GetChildrenByRole (Roles.Statement);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitSwitchSection (this);
	}

	public class CaseLabel : AstNode
	{
		public Expression Expression => GetChildByRole (Roles.Expression);

		public CaseLabel (Expression expression)
		{
			AddChild (expression, Roles.Expression);
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitCaseLabel (this);
	}
}
