// Stand-in replacement of ICSharpCode.NRefactory for Sharpie (written from its callers).
using System;
using System.Collections;
using System.Collections.Generic;

namespace ICSharpCode.NRefactory.CSharp
{
	public abstract class Statement : AstNode
	{
		// Lets an expression stand where a statement is expected, for example
		// `section.Statements.Add (new InvocationExpression (...))`.
		public static implicit operator Statement (Expression expression)
		{
			return expression == null ? null : new ExpressionStatement (expression);
		}

		public new Statement Clone () => (Statement)base.Clone ();
	}

	public class BlockStatement : Statement, IEnumerable<Statement>
	{
		public static readonly Role<Statement> StatementRole = new Role<Statement> ("Statement");

		public AstNodeCollection<Statement> Statements => GetChildrenByRole (StatementRole);

		public void Add (Statement statement) => Statements.Add (statement);

		public void Add (Expression expression) => Statements.Add (new ExpressionStatement (expression));

		public IEnumerator<Statement> GetEnumerator () => Statements.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitBlockStatement (this);
	}

	public class ExpressionStatement : Statement
	{
		public Expression Expression { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public ExpressionStatement ()
		{
		}

		public ExpressionStatement (Expression expression)
		{
			Expression = expression;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitExpressionStatement (this);
	}

	public class ReturnStatement : Statement
	{
		public Expression Expression { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public ReturnStatement ()
		{
		}

		public ReturnStatement (Expression returnExpression)
		{
			Expression = returnExpression;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitReturnStatement (this);
	}

	public class BreakStatement : Statement
	{
		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitBreakStatement (this);
	}

	public class SwitchStatement : Statement
	{
		public static readonly Role<SwitchSection> SwitchSectionRole = new Role<SwitchSection> ("SwitchSection");

		public AstNodeCollection<SwitchSection> SwitchSections => GetChildrenByRole (SwitchSectionRole);

		public Expression Expression { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitSwitchStatement (this);
	}

	public class SwitchSection : AstNode
	{
		public static readonly Role<CaseLabel> CaseLabelRole = new Role<CaseLabel> ("CaseLabel");

		public AstNodeCollection<CaseLabel> CaseLabels => GetChildrenByRole (CaseLabelRole);
		public AstNodeCollection<Statement> Statements => GetChildrenByRole (Roles.EmbeddedStatement);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitSwitchSection (this);
	}

	// A label with no expression is `default:`.
	public class CaseLabel : AstNode
	{
		public Expression Expression { get => GetChildByRole (Roles.Expression); set => SetChildByRole (Roles.Expression, value); }

		public CaseLabel ()
		{
		}

		public CaseLabel (Expression expression)
		{
			Expression = expression;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitCaseLabel (this);
	}
}
