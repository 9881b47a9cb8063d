// Stand-in replacement of ICSharpCode.NRefactory for Sharpie (written from its callers).
using System.Collections.Generic;

namespace ICSharpCode.NRefactory.CSharp
{
	public abstract class AstType : AstNode
	{
		// "System.Flags" is MemberType (SimpleType ("System"), "Flags").
		public static AstType Create (string dottedName)
		{
			var parts = dottedName.Split ('.');
			AstType type = new SimpleType (parts [0]);
			for (var i = 1; i < parts.Length; i++)
				type = new MemberType (type, parts [i]);
			return type;
		}

		public ComposedType MakeArrayType ()
		{
			var composed = this as ComposedType ?? new ComposedType { BaseType = this };
			composed.Arrays++;
			return composed;
		}

		public new AstType Clone () => (AstType)base.Clone ();

		public override string ToString () => GetText ();
	}

	public class SimpleType : AstType
	{
		public string Identifier { get; }
		public AstNodeCollection<AstType> TypeArguments => GetChildrenByRole (Roles.TypeArgument);

		public SimpleType (string identifier, IEnumerable<AstType> typeArguments = null)
		{
			Identifier = identifier;
			TypeArguments.AddRange (typeArguments ?? []);
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitSimpleType (this);
	}

	public class MemberType : AstType
	{
		public string MemberName { get; }
		public AstType Target => GetChildByRole (Roles.Type);
		public AstNodeCollection<AstType> TypeArguments => GetChildrenByRole (Roles.TypeArgument);

		public MemberType (AstType target, string memberName, IEnumerable<AstType> typeArguments = null)
		{
			AddChild (target, Roles.Type);
			MemberName = memberName;
			TypeArguments.AddRange (typeArguments ?? []);
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitMemberType (this);
	}

	public class PrimitiveType (string keyword) : AstType
	{
		public string Keyword { get; } = keyword;

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitPrimitiveType (this);
	}

	// BaseType followed by `[]` Arrays times: `string[][]`.
	public class ComposedType : AstType
	{
		/// <summary>
		/// Only a count of one-dimensional `[]` suffixes is kept here; NRefactory's ComposedType
		/// holds ArraySpecifiers with ranks plus nullable and pointer specifiers, and its
		/// MakeArrayType takes a rank.
		/// </summary>
		public int Arrays { get; set; }

		public AstType BaseType { get => GetChildByRole (Roles.Type); set => SetChildByRole (Roles.Type, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitComposedType (this);
	}
}
