// Stand-in replacement of ICSharpCode.NRefactory for Sharpie (written from its callers).
namespace ICSharpCode.NRefactory.CSharp
{
	/// <summary>
	/// Only the node kinds this stub defines have a method here; NRefactory's IAstVisitor has one
	/// for every node kind and also comes in generic IAstVisitor&lt;S&gt; and IAstVisitor&lt;T,
	/// S&gt; forms, which the stub lacks.
	/// </summary>
	public interface IAstVisitor
	{
		void VisitComment (Comment node);
		void VisitSyntaxTree (SyntaxTree node);
		void VisitNamespaceDeclaration (NamespaceDeclaration node);
		void VisitUsingDeclaration (UsingDeclaration node);
		void VisitTypeDeclaration (TypeDeclaration node);
		void VisitAttributeSection (AttributeSection node);
		void VisitAttribute (Attribute node);
		void VisitEnumMemberDeclaration (EnumMemberDeclaration node);
		void VisitMethodDeclaration (MethodDeclaration node);
		void VisitPropertyDeclaration (PropertyDeclaration node);
		void VisitAccessor (Accessor node);
		void VisitConstructorDeclaration (ConstructorDeclaration node);
		void VisitConstructorInitializer (ConstructorInitializer node);
		void VisitParameterDeclaration (ParameterDeclaration node);
		void VisitFieldDeclaration (FieldDeclaration node);
		void VisitVariableInitializer (VariableInitializer node);
		void VisitDelegateDeclaration (DelegateDeclaration node);
		void VisitSimpleType (SimpleType node);
		void VisitMemberType (MemberType node);
		void VisitPrimitiveType (PrimitiveType node);
		void VisitComposedType (ComposedType node);
		void VisitBlockStatement (BlockStatement node);
		void VisitExpressionStatement (ExpressionStatement node);
		void VisitReturnStatement (ReturnStatement node);
		void VisitBreakStatement (BreakStatement node);
		void VisitSwitchStatement (SwitchStatement node);
		void VisitSwitchSection (SwitchSection node);
		void VisitCaseLabel (CaseLabel node);
		void VisitInvocationExpression (InvocationExpression node);
		void VisitMemberReferenceExpression (MemberReferenceExpression node);
		void VisitIdentifierExpression (IdentifierExpression node);
		void VisitTypeReferenceExpression (TypeReferenceExpression node);
		void VisitCastExpression (CastExpression node);
		void VisitThisReferenceExpression (ThisReferenceExpression node);
		void VisitPrimitiveExpression (PrimitiveExpression node);
		void VisitTypeOfExpression (TypeOfExpression node);
	}

	// Visits every node depth-first. Children are visited from a snapshot, so a visit method may
	// remove the node it is given (or its siblings) from the tree.
	public abstract class DepthFirstAstVisitor : IAstVisitor
	{
		protected void VisitChildren (AstNode node)
		{
			foreach (var child in node.Children) {
				// A child whose Parent is no longer this node, because an earlier visit in this
				// loop removed or moved it, is skipped; NRefactory's own VisitChildren, which is
				// virtual there, reads the next sibling before each visit and has no such check.
				if (child.Parent == node)
					child.AcceptVisitor (this);
			}
		}

		public virtual void VisitComment (Comment node) => VisitChildren (node);
		public virtual void VisitSyntaxTree (SyntaxTree node) => VisitChildren (node);
		public virtual void VisitNamespaceDeclaration (NamespaceDeclaration node) => VisitChildren (node);
		public virtual void VisitUsingDeclaration (UsingDeclaration node) => VisitChildren (node);
		public virtual void VisitTypeDeclaration (TypeDeclaration node) => VisitChildren (node);
		public virtual void VisitAttributeSection (AttributeSection node) => VisitChildren (node);
		public virtual void VisitAttribute (Attribute node) => VisitChildren (node);
		public virtual void VisitEnumMemberDeclaration (EnumMemberDeclaration node) => VisitChildren (node);
		public virtual void VisitMethodDeclaration (MethodDeclaration node) => VisitChildren (node);
		public virtual void VisitPropertyDeclaration (PropertyDeclaration node) => VisitChildren (node);
		public virtual void VisitAccessor (Accessor node) => VisitChildren (node);
		public virtual void VisitConstructorDeclaration (ConstructorDeclaration node) => VisitChildren (node);
		public virtual void VisitConstructorInitializer (ConstructorInitializer node) => VisitChildren (node);
		public virtual void VisitParameterDeclaration (ParameterDeclaration node) => VisitChildren (node);
		public virtual void VisitFieldDeclaration (FieldDeclaration node) => VisitChildren (node);
		public virtual void VisitVariableInitializer (VariableInitializer node) => VisitChildren (node);
		public virtual void VisitDelegateDeclaration (DelegateDeclaration node) => VisitChildren (node);
		public virtual void VisitSimpleType (SimpleType node) => VisitChildren (node);
		public virtual void VisitMemberType (MemberType node) => VisitChildren (node);
		public virtual void VisitPrimitiveType (PrimitiveType node) => VisitChildren (node);
		public virtual void VisitComposedType (ComposedType node) => VisitChildren (node);
		public virtual void VisitBlockStatement (BlockStatement node) => VisitChildren (node);
		public virtual void VisitExpressionStatement (ExpressionStatement node) => VisitChildren (node);
		public virtual void VisitReturnStatement (ReturnStatement node) => VisitChildren (node);
		public virtual void VisitBreakStatement (BreakStatement node) => VisitChildren (node);
		public virtual void VisitSwitchStatement (SwitchStatement node) => VisitChildren (node);
		public virtual void VisitSwitchSection (SwitchSection node) => VisitChildren (node);
		public virtual void VisitCaseLabel (CaseLabel node) => VisitChildren (node);
		public virtual void VisitInvocationExpression (InvocationExpression node) => VisitChildren (node);
		public virtual void VisitMemberReferenceExpression (MemberReferenceExpression node) => VisitChildren (node);
		public virtual void VisitIdentifierExpression (IdentifierExpression node) => VisitChildren (node);
		public virtual void VisitTypeReferenceExpression (TypeReferenceExpression node) => VisitChildren (node);
		public virtual void VisitCastExpression (CastExpression node) => VisitChildren (node);
		public virtual void VisitThisReferenceExpression (ThisReferenceExpression node) => VisitChildren (node);
		public virtual void VisitPrimitiveExpression (PrimitiveExpression node) => VisitChildren (node);
		public virtual void VisitTypeOfExpression (TypeOfExpression node) => VisitChildren (node);
	}
}
