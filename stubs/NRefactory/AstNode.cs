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
		public string Name { get; }

		protected Role (string name)
		{
			Name = name;
		}

		public override string ToString () => Name;
	}

	public sealed class Role<T> : Role where T : AstNode
	{
		public Role (string name) : base (name)
		{
		}
	}

	public static class Roles
	{
		public static readonly Role<Comment> Comment = new Role<Comment> ("Comment");
		public static readonly Role<AstType> Type = new Role<AstType> ("Type");
		public static readonly Role<AstType> BaseType = new Role<AstType> ("BaseType");
		public static readonly Role<AstType> TypeArgument = new Role<AstType> ("TypeArgument");
		public static readonly Role<AstType> TargetType = new Role<AstType> ("TargetType");
		public static readonly Role<Expression> Expression = new Role<Expression> ("Expression");
		public static readonly Role<Expression> TargetExpression = new Role<Expression> ("Target");
		public static readonly Role<Expression> Argument = new Role<Expression> ("Argument");
		public static readonly Role<Expression> Left = new Role<Expression> ("Left");
		public static readonly Role<Expression> Right = new Role<Expression> ("Right");
		public static readonly Role<ParameterDeclaration> Parameter = new Role<ParameterDeclaration> ("Parameter");
		public static readonly Role<BlockStatement> Body = new Role<BlockStatement> ("Body");
		public static readonly Role<Statement> EmbeddedStatement = new Role<Statement> ("EmbeddedStatement");
		public static readonly Role<AttributeSection> AttributeSection = new Role<AttributeSection> ("AttributeSection");
		public static readonly Role<Attribute> Attribute = new Role<Attribute> ("Attribute");
		public static readonly Role<VariableInitializer> Variable = new Role<VariableInitializer> ("Variable");
		public static readonly Role<EntityDeclaration> TypeMemberRole = new Role<EntityDeclaration> ("Member");
		public static readonly Role<AstNode> Member = new Role<AstNode> ("Member");
		public static readonly Role<ArraySpecifier> ArraySpecifier = new Role<ArraySpecifier> ("ArraySpecifier");
	}

	public abstract class AstNode
	{
		AstNode parent;
		Role role;
		List<AstNode> children = new List<AstNode> ();

		public AstNode Parent => parent;
		public Role Role => role;
		public bool HasChildren => children.Count > 0;
		public IEnumerable<AstNode> Children => children.ToArray ();

		public IEnumerable<AstNode> Descendants {
			get {
				foreach (var child in Children) {
					yield return child;
					foreach (var d in child.Descendants)
						yield return d;
				}
			}
		}

		public IEnumerable<AstNode> Ancestors {
			get {
				for (var p = parent; p != null; p = p.parent)
					yield return p;
			}
		}

		public T GetParent<T> () where T : AstNode => Ancestors.OfType<T> ().FirstOrDefault ();

		public void Remove ()
		{
			if (parent != null) {
				parent.children.Remove (this);
				parent = null;
				role = null;
			}
		}

		public AstNode Clone ()
		{
			var copy = (AstNode)MemberwiseClone ();
			copy.parent = null;
			copy.role = null;
			copy.children = new List<AstNode> ();
			foreach (var child in children)
				copy.Insert (copy.children.Count, child.Clone (), child.role);
			return copy;
		}

		public abstract void AcceptVisitor (IAstVisitor visitor);

		public string GetText (CSharpFormattingOptions options = null)
		{
			var writer = new StringWriter ();
			AcceptVisitor (new CSharpOutputVisitor (writer, options ?? FormattingOptionsFactory.CreateMono ()));
			return writer.ToString ();
		}

		internal void Insert (int index, AstNode child, Role childRole)
		{
			if (child == null)
				return;
			if (child.parent != null)
				throw new ArgumentException ("Node is already used in another tree.", nameof (child));
			child.parent = this;
			child.role = childRole;
			children.Insert (index, child);
		}

		internal IEnumerable<AstNode> ChildrenWithRole (Role childRole) => children.Where (c => c.role == childRole);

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

		public AstNodeCollection<T> GetChildrenByRole<T> (Role<T> childRole) where T : AstNode => new AstNodeCollection<T> (this, childRole);

		public void AddChild<T> (T child, Role<T> childRole) where T : AstNode => Insert (children.Count, child, childRole);

		public void InsertChildBefore<T> (AstNode nextSibling, T child, Role<T> childRole) where T : AstNode
		{
			Insert (nextSibling == null ? children.Count : children.IndexOf (nextSibling), child, childRole);
		}

		public void InsertChildAfter<T> (AstNode prevSibling, T child, Role<T> childRole) where T : AstNode
		{
			Insert (prevSibling == null ? 0 : children.IndexOf (prevSibling) + 1, child, childRole);
		}
	}

	public class AstNodeCollection<T> : ICollection<T> where T : AstNode
	{
		readonly AstNode node;
		readonly Role<T> role;

		public AstNodeCollection (AstNode node, Role<T> role)
		{
			this.node = node;
			this.role = role;
		}

		public int Count => node.ChildrenWithRole (role).Count ();
		public bool IsReadOnly => false;

		public void Add (T element) => node.AddChild (element, role);

		public void AddRange (IEnumerable<T> nodes)
		{
			foreach (var n in nodes.ToList ())
				Add (n);
		}

		public bool Remove (T element)
		{
			if (element == null || element.Parent != node || element.Role != role)
				return false;
			element.Remove ();
			return true;
		}

		public void Clear ()
		{
			foreach (var n in this)
				n.Remove ();
		}

		public bool Contains (T element) => element != null && element.Parent == node && element.Role == role;

		public void CopyTo (T [] array, int arrayIndex) => Items ().CopyTo (array, arrayIndex);

		public void InsertBefore (T existingItem, T newItem) => node.InsertChildBefore (existingItem, newItem, role);

		public void InsertAfter (T existingItem, T newItem)
		{
			// After the last item of the role when existingItem is null, so the order stays.
			node.InsertChildAfter (existingItem ?? this.LastOrDefault (), newItem, role);
		}

		List<T> Items () => node.ChildrenWithRole (role).Cast<T> ().ToList ();

		public IEnumerator<T> GetEnumerator () => Items ().GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public enum CommentType
	{
		SingleLine,
		MultiLine,
		Documentation,
	}

	public class Comment : AstNode
	{
		public CommentType CommentType { get; set; }
		public string Content { get; set; }

		public Comment (string content, CommentType type = CommentType.SingleLine)
		{
			Content = content;
			CommentType = type;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitComment (this);
	}

	public class SyntaxTree : AstNode
	{
		public static readonly Role<AstNode> MemberRole = Roles.Member;

		public string FileName { get; set; }
		public AstNodeCollection<AstNode> Members => GetChildrenByRole (MemberRole);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitSyntaxTree (this);
	}

	public class NamespaceDeclaration : AstNode
	{
		public static readonly Role<AstNode> MemberRole = Roles.Member;

		public string Name { get; set; }
		public AstNodeCollection<AstNode> Members => GetChildrenByRole (MemberRole);

		public NamespaceDeclaration ()
		{
		}

		public NamespaceDeclaration (string name)
		{
			Name = name;
		}

		public void AddMember (AstNode child) => Members.Add (child);

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitNamespaceDeclaration (this);
	}

	public class UsingDeclaration : AstNode
	{
		public string Namespace { get; set; }

		public UsingDeclaration ()
		{
		}

		public UsingDeclaration (string nameSpace)
		{
			Namespace = nameSpace;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitUsingDeclaration (this);
	}
}
