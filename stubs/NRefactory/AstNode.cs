// Stand-in replacement of ICSharpCode.NRefactory for Sharpie (written from its callers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ICSharpCode.NRefactory.CSharp
{
	public class Role
	{
	}

	public sealed class Role<T> : Role where T : AstNode
	{
	}

	public static class Roles
	{
		public static readonly Role<Comment> Comment = new ();
		public static readonly Role<AstType> Type = new ();
		public static readonly Role<AstType> BaseType = new ();
		public static readonly Role<AstType> TypeArgument = new ();
		public static readonly Role<Expression> Expression = new ();
		public static readonly Role<Expression> Argument = new ();
		public static readonly Role<ParameterDeclaration> Parameter = new ();
		public static readonly Role<BlockStatement> Body = new ();
		public static readonly Role<Statement> Statement = new ();
		public static readonly Role<AttributeSection> AttributeSection = new ();
		public static readonly Role<Attribute> Attribute = new ();
		public static readonly Role<VariableInitializer> Variable = new ();
		public static readonly Role<EntityDeclaration> TypeMember = new ();
		public static readonly Role<AstNode> Member = new ();
		public static readonly Role<Accessor> Getter = new ();
		public static readonly Role<Accessor> Setter = new ();
		public static readonly Role<ConstructorInitializer> Initializer = new ();
		public static readonly Role<SwitchSection> SwitchSection = new ();
		public static readonly Role<CaseLabel> CaseLabel = new ();
	}

	public abstract class AstNode
	{
		List<AstNode> children = new ();

		public AstNode Parent { get; private set; }
		public Role Role { get; private set; }
		public IEnumerable<AstNode> Children => children.ToArray ();
		public IEnumerable<AstNode> Descendants => Children.SelectMany (c => c.Descendants.Prepend (c));

		public T GetParent<T> () where T : AstNode => Parent as T ?? Parent?.GetParent<T> ();

		public void Remove ()
		{
			Parent?.children.Remove (this);
			Parent = null;
			Role = null;
		}

		public AstNode Clone ()
		{
			var copy = (AstNode)MemberwiseClone ();
			copy.Parent = null;
			copy.Role = null;
			copy.children = new ();
			foreach (var child in children)
				copy.Insert (copy.children.Count, child.Clone (), child.Role);
			return copy;
		}

		public abstract void AcceptVisitor (IAstVisitor visitor);

		public string GetText ()
		{
			var writer = new StringWriter ();
			AcceptVisitor (new CSharpOutputVisitor (writer, null));
			return writer.ToString ();
		}

		internal void Insert (int index, AstNode child, Role childRole)
		{
			if (child == null)
				return;
			if (child.Parent != null)
				throw new ArgumentException ("Node is already used in another tree.", nameof (child));
			child.Parent = this;
			child.Role = childRole;
			children.Insert (index, child);
		}

		internal IEnumerable<AstNode> ChildrenWithRole (Role childRole) => children.Where (c => c.Role == childRole);

		protected T GetChildByRole<T> (Role<T> childRole) where T : AstNode => (T)ChildrenWithRole (childRole).FirstOrDefault ();

		protected void SetChildByRole<T> (Role<T> childRole, T value) where T : AstNode
		{
			var old = GetChildByRole (childRole);
			if (old == value)
				return;
			var i = old == null ? children.Count : children.IndexOf (old);
			old?.Remove ();
			Insert (i, value, childRole);
		}

		public AstNodeCollection<T> GetChildrenByRole<T> (Role<T> childRole) where T : AstNode => new (this, childRole);

		public void AddChild<T> (T child, Role<T> childRole) where T : AstNode => Insert (children.Count, child, childRole);

		public void InsertChildBefore<T> (AstNode nextSibling, T child, Role<T> childRole) where T : AstNode
		{
			Insert (nextSibling == null ? children.Count : children.IndexOf (nextSibling), child, childRole);
		}
	}

	public class AstNodeCollection<T> (AstNode node, Role<T> role) : IEnumerable<T> where T : AstNode
	{
		public int Count => node.ChildrenWithRole (role).Count ();

		public void Add (T element) => node.AddChild (element, role);

		public void AddRange (IEnumerable<T> nodes)
		{
			foreach (var n in nodes.ToList ())
				Add (n);
		}

		public void InsertBefore (T existingItem, T newItem) => node.InsertChildBefore (existingItem, newItem, role);

		public IEnumerator<T> GetEnumerator () => node.ChildrenWithRole (role).Cast<T> ().ToList ().GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class Comment (string content) : AstNode
	{
		public string Content { get; } = content;

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitComment (this);
	}

	public class SyntaxTree : AstNode
	{
		public string FileName { get; set; }
		public AstNodeCollection<AstNode> Members => GetChildrenByRole (Roles.Member);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitSyntaxTree (this);
	}

	public class NamespaceDeclaration (string name) : AstNode
	{
		public string Name { get; set; } = name;
		public AstNodeCollection<AstNode> Members => GetChildrenByRole (Roles.Member);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitNamespaceDeclaration (this);
	}

	public class UsingDeclaration (string nameSpace) : AstNode
	{
		public string Namespace { get; } = nameSpace;

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitUsingDeclaration (this);
	}
}
