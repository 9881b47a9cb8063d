// Stand-in replacement of ICSharpCode.NRefactory for Sharpie (written from its callers).
using System;
using System.Collections.Generic;

namespace ICSharpCode.NRefactory.CSharp
{
	public abstract class AstType : AstNode
	{
		// A dotted name becomes nested MemberTypes over a SimpleType: "System.Flags" is
		// MemberType (SimpleType ("System"), "Flags").
		public static AstType Create (string dottedName)
		{
			var parts = dottedName.Split ('.');
			AstType type = new SimpleType (parts [0]);
			for (var i = 1; i < parts.Length; i++)
				type = new MemberType (type, parts [i]);
			return type;
		}

		public ComposedType MakePointerType ()
		{
			var composed = this as ComposedType;
			if (composed != null && composed.ArraySpecifiers.Count == 0) {
				composed.PointerRank++;
				return composed;
			}
			return new ComposedType { BaseType = this, PointerRank = 1 };
		}

		public ComposedType MakeArrayType (int dimensions = 1)
		{
			var composed = this as ComposedType ?? new ComposedType { BaseType = this };
			composed.ArraySpecifiers.Add (new ArraySpecifier (dimensions));
			return composed;
		}

		public ComposedType MakeNullableType () => new ComposedType { BaseType = this, HasNullableSpecifier = true };

		public new AstType Clone () => (AstType)base.Clone ();

		public override string ToString () => GetText ();
	}

	public class SimpleType : AstType
	{
		public string Identifier { get; set; }
		public AstNodeCollection<AstType> TypeArguments => GetChildrenByRole (Roles.TypeArgument);

		public SimpleType ()
		{
		}

		public SimpleType (string identifier)
		{
			Identifier = identifier;
		}

		public SimpleType (string identifier, IEnumerable<AstType> typeArguments) : this (identifier)
		{
			if (typeArguments != null)
				TypeArguments.AddRange (typeArguments);
		}

		public SimpleType (string identifier, params AstType [] typeArguments) : this (identifier, (IEnumerable<AstType>)typeArguments)
		{
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitSimpleType (this);
	}

	public class MemberType : AstType
	{
		public string MemberName { get; set; }
		public bool IsDoubleColon { get; set; }
		public AstNodeCollection<AstType> TypeArguments => GetChildrenByRole (Roles.TypeArgument);

		public AstType Target { get => GetChildByRole (Roles.TargetType); set => SetChildByRole (Roles.TargetType, value); }

		public MemberType ()
		{
		}

		public MemberType (AstType target, string memberName)
		{
			Target = target;
			MemberName = memberName;
		}

		public MemberType (AstType target, string memberName, IEnumerable<AstType> typeArguments) : this (target, memberName)
		{
			if (typeArguments != null)
				TypeArguments.AddRange (typeArguments);
		}

		public MemberType (AstType target, string memberName, params AstType [] typeArguments) : this (target, memberName, (IEnumerable<AstType>)typeArguments)
		{
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitMemberType (this);
	}

	public class PrimitiveType : AstType
	{
		public string Keyword { get; set; }

		public PrimitiveType ()
		{
		}

		public PrimitiveType (string keyword)
		{
			Keyword = keyword;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitPrimitiveType (this);
	}

	// BaseType, then `?`, then PointerRank `*`, then the array specifiers: `int?*[]`.
	public class ComposedType : AstType
	{
		public bool HasNullableSpecifier { get; set; }
		public int PointerRank { get; set; }
		public AstNodeCollection<ArraySpecifier> ArraySpecifiers => GetChildrenByRole (Roles.ArraySpecifier);

		public AstType BaseType { get => GetChildByRole (Roles.Type); set => SetChildByRole (Roles.Type, value); }

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitComposedType (this);
	}

	public class ArraySpecifier : AstNode
	{
		public int Dimensions { get; set; } = 1;

		public ArraySpecifier ()
		{
		}

		public ArraySpecifier (int dimensions)
		{
			Dimensions = dimensions;
		}

		public override void AcceptVisitor (IAstVisitor visitor) => visitor.VisitArraySpecifier (this);
	}
}
