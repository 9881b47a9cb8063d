using System;
using System.Collections.Generic;
using ClangSharp.Interop;

namespace Clang.Ast {
	public enum NullabilityKind {
		None,
		NonNull,
		Nullable,
		Unspecified,
		NullableResult
	}

	/// <summary>
	/// The builtin type kinds (named after Clang's BuiltinType::Kind); any other is Other.
	/// </summary>
	public enum BuiltinTypeKind {
		Other,
		Void,
		Bool,
		Char_U,
		UChar,
		WChar,
		Char16,
		Char32,
		UShort,
		UInt,
		ULong,
		ULongLong,
		UInt128,
		Char_S,
		SChar,
		Short,
		Int,
		Long,
		LongLong,
		Int128,
		Half,
		Float16,
		Float,
		Double,
		LongDouble,
		Float128,
		NullPtr,
		ObjCId,
		ObjCClass,
		ObjCSel
	}

	/// <summary>
	/// A type with its const/volatile/restrict qualifiers, as written (with its sugar).
	/// </summary>
	public readonly struct QualType : IEquatable<QualType> {
		readonly AstContext context;
		readonly CXType type;

		internal QualType (AstContext context, CXType type)
		{
			this.context = context;
			this.type = type;
		}

		public CXType NativeType => type;

		public bool IsNull => context == null || type.kind == CXTypeKind.CXType_Invalid;

		/// <summary>
		/// The node of the unqualified type; null for a null QualType.
		/// </summary>
		public Type Type => IsNull ? null : context.NodeFactory.GetType (type);

		public QualType CanonicalQualType => new QualType (context, type.CanonicalType);

		public bool IsConst => type.IsConstQualified;

		public bool IsVolatile => type.IsVolatileQualified;

		public bool IsRestrict => type.IsRestrictQualified;

		public NullabilityKind Nullability => NullabilityOf (type);

		internal static NullabilityKind NullabilityOf (CXType type)
		{
			switch (type.Nullability) {
			case CXTypeNullabilityKind.CXTypeNullability_NonNull: return NullabilityKind.NonNull;
			case CXTypeNullabilityKind.CXTypeNullability_Nullable: return NullabilityKind.Nullable;
			case CXTypeNullabilityKind.CXTypeNullability_Unspecified: return NullabilityKind.Unspecified;
			case CXTypeNullabilityKind.CXTypeNullability_NullableResult: return NullabilityKind.NullableResult;
			default: return NullabilityKind.None;
			}
		}

		public void Accept (AstVisitor visitor) => Type?.Accept (visitor);

		public bool Equals (QualType other) => IsNull ? other.IsNull : !other.IsNull && type.Equals (other.type);

		public override bool Equals (object obj) => obj is QualType other && Equals (other);

		public override int GetHashCode () => IsNull ? 0 : type.GetHashCode ();

		public static bool operator == (QualType a, QualType b) => a.Equals (b);

		public static bool operator != (QualType a, QualType b) => !a.Equals (b);

		/// <summary>
		/// The spelling of the type in C, e.g. "const char *".
		/// </summary>
		public override string ToString () => IsNull ? string.Empty : AstContext.ToString (type.Spelling);
	}

	public abstract class Type : Node {
		internal Type (AstContext context, CXType type) : base (Utils.NodeFactory.GetHandle (type))
		{
			AstContext = context;
			NativeType = type;
		}

		public AstContext AstContext { get; }

		public CXType NativeType { get; }

		public QualType CanonicalQualType => GetQualType (NativeType.CanonicalType);

		protected QualType GetQualType (CXType type) => new QualType (AstContext, type);

		protected T GetDecl<T> (CXCursor cursor) where T : Decl => AstContext.NodeFactory.GetDecl (cursor) as T;

		protected IReadOnlyList<ObjCProtocolDecl> GetProtocols (CXType objectType)
		{
			var list = new List<ObjCProtocolDecl> ();
			for (uint i = 0; i < objectType.NumObjCProtocolRefs; i++)
				list.Add (GetDecl<ObjCProtocolDecl> (objectType.GetObjCProtocolDecl (i)));
			return list;
		}

		public override void Accept (AstVisitor visitor) => visitor.VisitType (this);

		public override string ToString () => AstContext.ToString (NativeType.Spelling);
	}

	public class BuiltinType : Type {
		internal BuiltinType (AstContext context, CXType type) : base (context, type) { }

		public BuiltinTypeKind Kind => Utils.NodeFactory.GetBuiltinTypeKind (NativeType.kind);

		public override void Accept (AstVisitor visitor) => visitor.VisitBuiltinType (this);
	}

	public class PointerType : Type {
		internal PointerType (AstContext context, CXType type) : base (context, type) { }

		public QualType PointeeQualType => GetQualType (NativeType.PointeeType);

		public override void Accept (AstVisitor visitor) => visitor.VisitPointerType (this);
	}

	public class BlockPointerType : Type {
		internal BlockPointerType (AstContext context, CXType type) : base (context, type) { }

		public QualType PointeeQualType => GetQualType (NativeType.PointeeType);

		public override void Accept (AstVisitor visitor) => visitor.VisitBlockPointerType (this);
	}

	public class ObjCObjectPointerType : Type {
		internal ObjCObjectPointerType (AstContext context, CXType type) : base (context, type) { }

		public QualType PointeeQualType => GetQualType (NativeType.PointeeType);

		/// <summary>
		/// The class pointed to; null for id and id&lt;P&gt;.
		/// </summary>
		public ObjCInterfaceDecl InterfaceDecl => GetDecl<ObjCInterfaceDecl> (NativeType.PointeeType.Declaration);

		public IReadOnlyList<ObjCProtocolDecl> Protocols => GetProtocols (NativeType.PointeeType);

		public override void Accept (AstVisitor visitor) => visitor.VisitObjCObjectPointerType (this);
	}

	public abstract class FunctionType : Type {
		internal FunctionType (AstContext context, CXType type) : base (context, type) { }

		public QualType ReturnQualType => GetQualType (NativeType.ResultType);

		public override void Accept (AstVisitor visitor) => visitor.VisitFunctionType (this);
	}

	public class FunctionProtoType : FunctionType {
		internal FunctionProtoType (AstContext context, CXType type) : base (context, type) { }

		public IEnumerable<QualType> ParameterQualTypes {
			get {
				for (uint i = 0; i < Math.Max (0, NativeType.NumArgTypes); i++)
					yield return GetQualType (NativeType.GetArgType (i));
			}
		}

		public bool IsVariadic => NativeType.IsFunctionTypeVariadic;

		public override void Accept (AstVisitor visitor) => visitor.VisitFunctionProtoType (this);
	}

	public class FunctionNoProtoType : FunctionType {
		internal FunctionNoProtoType (AstContext context, CXType type) : base (context, type) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitFunctionNoProtoType (this);
	}

	public class TypedefType : Type {
		internal TypedefType (AstContext context, CXType type) : base (context, type) { }

		public TypedefNameDecl Decl => GetDecl<TypedefNameDecl> (NativeType.Declaration);

		public override void Accept (AstVisitor visitor) => visitor.VisitTypedefType (this);
	}

	/// <summary>
	/// A type name as written (struct S, NSInteger, ...), which Clang 16+ puts around every named type.
	/// </summary>
	public class ElaboratedType : Type {
		internal ElaboratedType (AstContext context, CXType type) : base (context, type) { }

		public QualType NamedQualType => GetQualType (NativeType.NamedType);

		public override void Accept (AstVisitor visitor) => visitor.VisitElaboratedType (this);
	}

	public abstract class TagType : Type {
		internal TagType (AstContext context, CXType type) : base (context, type) { }

		/// <summary>
		/// The definition of the tag when there is one, else its declaration.
		/// </summary>
		public TagDecl Decl => GetDecl<TagDecl> (NativeType.Declaration);

		public override void Accept (AstVisitor visitor) => visitor.VisitTagType (this);
	}

	public class RecordType : TagType {
		internal RecordType (AstContext context, CXType type) : base (context, type) { }

		public new RecordDecl Decl => (RecordDecl) base.Decl;

		public override void Accept (AstVisitor visitor) => visitor.VisitRecordType (this);
	}

	public class EnumType : TagType {
		internal EnumType (AstContext context, CXType type) : base (context, type) { }

		public new EnumDecl Decl => (EnumDecl) base.Decl;

		public override void Accept (AstVisitor visitor) => visitor.VisitEnumType (this);
	}

	public class ParenType : Type {
		internal ParenType (AstContext context, CXType type) : base (context, type) { }

		public QualType InnerQualType => GetQualType (NativeType.Desugar);

		public override void Accept (AstVisitor visitor) => visitor.VisitParenType (this);
	}

	/// <summary>
	/// A type with a type attribute, e.g. a nullability (NSString * _Nullable).
	/// </summary>
	public class AttributedType : Type {
		internal AttributedType (AstContext context, CXType type) : base (context, type) { }

		public QualType ModifiedQualType => GetQualType (NativeType.ModifiedType);

		public QualType EquivalentQualType => GetQualType (NativeType.EquivalentType);

		public NullabilityKind Nullability => QualType.NullabilityOf (NativeType);

		public override void Accept (AstVisitor visitor) => visitor.VisitAttributedType (this);
	}

	public abstract class ArrayType : Type {
		internal ArrayType (AstContext context, CXType type) : base (context, type) { }

		public QualType ElementQualType => GetQualType (NativeType.ArrayElementType);

		public override void Accept (AstVisitor visitor) => visitor.VisitArrayType (this);
	}

	public class ConstantArrayType : ArrayType {
		internal ConstantArrayType (AstContext context, CXType type) : base (context, type) { }

		public long Size => NativeType.ArraySize;

		public override void Accept (AstVisitor visitor) => visitor.VisitConstantArrayType (this);
	}

	public class IncompleteArrayType : ArrayType {
		internal IncompleteArrayType (AstContext context, CXType type) : base (context, type) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitIncompleteArrayType (this);
	}

	public class ObjCObjectType : Type {
		internal ObjCObjectType (AstContext context, CXType type) : base (context, type) { }

		public ObjCInterfaceDecl InterfaceDecl => GetDecl<ObjCInterfaceDecl> (NativeType.Declaration);

		public IReadOnlyList<ObjCProtocolDecl> Protocols => GetProtocols (NativeType);

		public IEnumerable<QualType> TypeArgs {
			get {
				for (uint i = 0; i < NativeType.NumObjCTypeArgs; i++)
					yield return GetQualType (NativeType.GetObjCTypeArg (i));
			}
		}

		public override void Accept (AstVisitor visitor) => visitor.VisitObjCObjectType (this);
	}

	public class ObjCInterfaceType : ObjCObjectType {
		internal ObjCInterfaceType (AstContext context, CXType type) : base (context, type) { }

		public ObjCInterfaceDecl Decl => InterfaceDecl;

		public override void Accept (AstVisitor visitor) => visitor.VisitObjCInterfaceType (this);
	}

	public class ObjCTypeParamType : Type {
		internal ObjCTypeParamType (AstContext context, CXType type) : base (context, type) { }

		public TypedefNameDecl Decl => GetDecl<TypedefNameDecl> (NativeType.Declaration);

		public override void Accept (AstVisitor visitor) => visitor.VisitObjCTypeParamType (this);
	}

	/// <summary>
	/// Any type class this binding does not model (references, vectors, templates, ...).
	/// </summary>
	public class OtherType : Type {
		internal OtherType (AstContext context, CXType type) : base (context, type) { }

		public string TypeClassName => NativeType.TypeClassSpelling;

		public override void Accept (AstVisitor visitor) => visitor.VisitOtherType (this);
	}
}
