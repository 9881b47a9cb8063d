/*
 * QualType is a small value that pairs a libclang CXType with the AstContext that owns it. Reading
 * its Type hands the CXType to the NodeFactory, which returns the matching Type subclass. Each
 * Type keeps its CXType and exposes the types it is built from (pointee, element, return,
 * parameters, the sugar beneath it) as further QualTypes, so callers step through a type one layer
 * at a time. Accept dispatches to the VisitX for the exact class, as declarations do.
 */
using System.Collections.Generic;
using ClangSharp.Interop;
using Clang.Utils;

namespace Clang.Ast {
	public enum NullabilityKind {
		None,
		NonNull,
		Nullable,
		Unspecified,
		NullableResult
	}

	// Mapped by name from CXTypeKind; any other is Other.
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
		Char_S,
		SChar,
		Short,
		Int,
		Long,
		LongLong,
		Float,
		Double,
		LongDouble,
		ObjCId,
		ObjCClass,
		ObjCSel
	}

	public readonly struct QualType {
		readonly AstContext context;
		readonly CXType type;

		internal QualType (AstContext context, CXType type)
		{
			this.context = context;
			this.type = type;
		}

		/// <summary>
		/// True for default(QualType), whose context is null, and for a CXType of kind Invalid.
		/// </summary>
		public bool IsNull => context == null || type.kind == CXTypeKind.CXType_Invalid;

		public Type Type => IsNull ? null : context.NodeFactory.GetType (type);

		public QualType CanonicalQualType => new QualType (context, type.CanonicalType);

		/// <summary>
		/// Qualifiers of this layer only: for const char * IsConst is false, while its
		/// PointeeQualType's IsConst is true.
		/// </summary>
		public bool IsConst => type.IsConstQualified;

		public bool IsVolatile => type.IsVolatileQualified;

		public bool IsRestrict => type.IsRestrictQualified;

		public NullabilityKind Nullability => NullabilityOf (type);

		/// <summary>
		/// Any other value maps to None.
		/// </summary>
		internal static NullabilityKind NullabilityOf (CXType type) => type.Nullability switch {
			CXTypeNullabilityKind.CXTypeNullability_NonNull => NullabilityKind.NonNull,
			CXTypeNullabilityKind.CXTypeNullability_Nullable => NullabilityKind.Nullable,
			CXTypeNullabilityKind.CXTypeNullability_Unspecified => NullabilityKind.Unspecified,
			CXTypeNullabilityKind.CXTypeNullability_NullableResult => NullabilityKind.NullableResult,
			_ => NullabilityKind.None
		};

		/// <summary>
		/// Does nothing for a null QualType, or when the factory returns no Type.
		/// </summary>
		public void Accept (AstVisitor visitor) => Type?.Accept (visitor);

		/// <summary>
		/// Returns the empty string for a null QualType instead of asking libclang to spell an
		/// invalid type.
		/// </summary>
		public override string ToString () => IsNull ? string.Empty : AstContext.ToString (type.Spelling);
	}

	public abstract class Type : Node {
		// Set by the NodeFactory.
		public AstContext AstContext { get; internal set; }

		internal Type (CXType type)
		{
			NativeType = type;
		}

		public CXType NativeType { get; }

		protected QualType GetQualType (CXType type) => new QualType (AstContext, type);

		public override void Accept (AstVisitor visitor) => visitor.VisitType (this);

		public override string ToString () => AstContext.ToString (NativeType.Spelling);
	}

	public class BuiltinType : Type {
		internal BuiltinType (CXType type) : base (type) { }

		/// <summary>
		/// Any libclang kind without a same-named member, such as Int128, gives Other.
		/// </summary>
		public BuiltinTypeKind Kind => NodeFactory.GetBuiltinTypeKind (NativeType.kind);

		public override void Accept (AstVisitor visitor) => visitor.VisitBuiltinType (this);
	}

	public class PointerType : Type {
		internal PointerType (CXType type) : base (type) { }

		public QualType PointeeQualType => GetQualType (NativeType.PointeeType);

		public override void Accept (AstVisitor visitor) => visitor.VisitPointerType (this);
	}

	public class BlockPointerType : Type {
		internal BlockPointerType (CXType type) : base (type) { }

		public QualType PointeeQualType => GetQualType (NativeType.PointeeType);

		public override void Accept (AstVisitor visitor) => visitor.VisitBlockPointerType (this);
	}

	public class ObjCObjectPointerType : Type {
		internal ObjCObjectPointerType (CXType type) : base (type) { }

		public QualType PointeeQualType => GetQualType (NativeType.PointeeType);

		// The class pointed to; null for id and id<P>.
		public ObjCInterfaceDecl InterfaceDecl => AstContext.GetDecl<ObjCInterfaceDecl> (NativeType.PointeeType.Declaration);

		/// <summary>
		/// The pointee's protocol qualifiers in order, so id&lt;NSCopying, NSCoding&gt; gives two
		/// entries. Unlike Decl.GetList, an entry whose cursor maps to no ObjCProtocolDecl stays in
		/// the list as null. A new list is built on each read.
		/// </summary>
		public IReadOnlyList<ObjCProtocolDecl> Protocols {
			get {
				var list = new List<ObjCProtocolDecl> ();
				for (uint i = 0; i < NativeType.PointeeType.NumObjCProtocolRefs; i++)
					list.Add (AstContext.GetDecl<ObjCProtocolDecl> (NativeType.PointeeType.GetObjCProtocolDecl (i)));
				return list;
			}
		}

		public override void Accept (AstVisitor visitor) => visitor.VisitObjCObjectPointerType (this);
	}

	public abstract class FunctionType : Type {
		internal FunctionType (CXType type) : base (type) { }

		public QualType ReturnQualType => GetQualType (NativeType.ResultType);

		public override void Accept (AstVisitor visitor) => visitor.VisitFunctionType (this);
	}

	public class FunctionProtoType : FunctionType {
		internal FunctionProtoType (CXType type) : base (type) { }

		/// <summary>
		/// Lazy, and read again on each enumeration; the ... of a variadic function adds no entry
		/// and is reported by IsVariadic.
		/// </summary>
		public IEnumerable<QualType> ParameterQualTypes {
			get {
				for (uint i = 0; i < NativeType.NumArgTypes; i++)
					yield return GetQualType (NativeType.GetArgType (i));
			}
		}

		public bool IsVariadic => NativeType.IsFunctionTypeVariadic;

		public override void Accept (AstVisitor visitor) => visitor.VisitFunctionProtoType (this);
	}

	public class FunctionNoProtoType : FunctionType {
		internal FunctionNoProtoType (CXType type) : base (type) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitFunctionNoProtoType (this);
	}

	public class TypedefType : Type {
		internal TypedefType (CXType type) : base (type) { }

		public TypedefNameDecl Decl => AstContext.GetDecl<TypedefNameDecl> (NativeType.Declaration);

		public override void Accept (AstVisitor visitor) => visitor.VisitTypedefType (this);
	}

	// Clang 16+ puts it around every named type.
	public class ElaboratedType : Type {
		internal ElaboratedType (CXType type) : base (type) { }

		/// <summary>
		/// The type beneath the sugar, e.g. the RecordType under a written struct S;
		/// CXXRecordDecl.BaseSpecifiers unwraps one such layer.
		/// </summary>
		public QualType NamedQualType => GetQualType (NativeType.NamedType);

		public override void Accept (AstVisitor visitor) => visitor.VisitElaboratedType (this);
	}

	public abstract class TagType : Type {
		internal TagType (CXType type) : base (type) { }

		/// <summary>
		/// Resolved through the type's declaration cursor; null if that cursor maps to no TagDecl.
		/// </summary>
		public TagDecl Decl => AstContext.GetDecl<TagDecl> (NativeType.Declaration);

		public override void Accept (AstVisitor visitor) => visitor.VisitTagType (this);
	}

	public class RecordType : TagType {
		internal RecordType (CXType type) : base (type) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitRecordType (this);
	}

	public class EnumType : TagType {
		internal EnumType (CXType type) : base (type) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitEnumType (this);
	}

	public class ParenType : Type {
		internal ParenType (CXType type) : base (type) { }

		/// <summary>
		/// Desugar removes the parentheses. In int (*)(void), the pointee is a ParenType around the
		/// function type.
		/// </summary>
		public QualType InnerQualType => GetQualType (NativeType.Desugar);

		public override void Accept (AstVisitor visitor) => visitor.VisitParenType (this);
	}

	public class AttributedType : Type {
		internal AttributedType (CXType type) : base (type) { }

		/// <summary>
		/// The type without the attribute: for NSString * _Nonnull it is NSString *, while
		/// Nullability reads the attribute on this type.
		/// </summary>
		public QualType ModifiedQualType => GetQualType (NativeType.ModifiedType);

		public NullabilityKind Nullability => QualType.NullabilityOf (NativeType);

		public override void Accept (AstVisitor visitor) => visitor.VisitAttributedType (this);
	}

	public abstract class ArrayType : Type {
		internal ArrayType (CXType type) : base (type) { }

		public QualType ElementQualType => GetQualType (NativeType.ArrayElementType);

		public override void Accept (AstVisitor visitor) => visitor.VisitArrayType (this);
	}

	public class ConstantArrayType : ArrayType {
		internal ConstantArrayType (CXType type) : base (type) { }

		/// <summary>
		/// The element count of the outermost dimension: int [4][2] gives 4, and its
		/// ElementQualType is int [2].
		/// </summary>
		public long Size => NativeType.ArraySize;

		public override void Accept (AstVisitor visitor) => visitor.VisitConstantArrayType (this);
	}

	public class IncompleteArrayType : ArrayType {
		internal IncompleteArrayType (CXType type) : base (type) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitIncompleteArrayType (this);
	}

	public class ObjCObjectType : Type {
		internal ObjCObjectType (CXType type) : base (type) { }

		/// <summary>
		/// The type arguments of a specialized Objective-C class, e.g. NSString * for
		/// NSArray&lt;NSString *&gt;. Empty when none are written.
		/// </summary>
		public IEnumerable<QualType> TypeArgs {
			get {
				for (uint i = 0; i < NativeType.NumObjCTypeArgs; i++)
					yield return GetQualType (NativeType.GetObjCTypeArg (i));
			}
		}

		public override void Accept (AstVisitor visitor) => visitor.VisitObjCObjectType (this);
	}

	public class ObjCInterfaceType : ObjCObjectType {
		internal ObjCInterfaceType (CXType type) : base (type) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitObjCInterfaceType (this);
	}

	public class ObjCTypeParamType : Type {
		internal ObjCTypeParamType (CXType type) : base (type) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitObjCTypeParamType (this);
	}

	public class OtherType : Type {
		internal OtherType (CXType type) : base (type) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitOtherType (this);
	}
}
