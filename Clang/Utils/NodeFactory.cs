/*
 * Maps libclang cursors and types to managed AST nodes, creating each node once and caching it by
 * its native pointer, so repeated lookups return the same object. GetDecl and GetType choose the
 * node class from the Clang declaration kind or type class, fall back to NamedDecl, Decl or
 * OtherType, and attach the owning AstContext. The static maps translate native enums to managed
 * ones by matching member names after a prefix.
 */
using System;
using System.Collections.Generic;
using ClangSharp.Interop;
using Clang.Ast;

using static ClangSharp.Interop.CX_DeclKind;
using static ClangSharp.Interop.CX_TypeClass;

using Type = Clang.Ast.Type;

namespace Clang.Utils {
	// The same Clang Decl (or unqualified Type) always gives the same node.
	public sealed class NodeFactory {
		/// <summary>
		/// For example, CX_DeclKind_Enum loses its prefix to become "Enum" and maps to the DeclKind
		/// member of that name, if there is one.
		/// </summary>
		internal static readonly Func<CX_DeclKind, DeclKind> GetDeclKind = MapByName<CX_DeclKind, DeclKind> ("CX_DeclKind_");
		internal static readonly Func<CXTypeKind, BuiltinTypeKind> GetBuiltinTypeKind = MapByName<CXTypeKind, BuiltinTypeKind> ("CXType_");

		readonly AstContext context;
		readonly Dictionary<IntPtr, Decl> decls = new Dictionary<IntPtr, Decl> ();
		readonly Dictionary<IntPtr, Type> types = new Dictionary<IntPtr, Type> ();

		internal NodeFactory (AstContext context)
		{
			this.context = context;
		}

		// Aliases included; unmapped members give Other (default).
		static Func<TNative, TManaged> MapByName<TNative, TManaged> (string prefix) where TNative : struct, Enum where TManaged : struct, Enum
		{
			var map = new Dictionary<TNative, TManaged> ();
			foreach (var name in Enum.GetNames<TNative> ()) {
				// Several native names with one value map the same key, and the last name found
				// wins.
				if (Enum.TryParse<TManaged> (name.Substring (prefix.Length), out var value))
					map [Enum.Parse<TNative> (name)] = value;
			}
			// Kinds without a managed counterpart map to default(TManaged).
			return kind => map.TryGetValue (kind, out var value) ? value : default;
		}

		/// <summary>
		/// The first data pointer is the cache key, so two cursors for one declaration share a
		/// node.
		/// </summary>
		internal static unsafe IntPtr GetHandle (CXCursor cursor) => (IntPtr) cursor.data [0];

		internal static unsafe IntPtr GetHandle (CXType type) => (IntPtr) type.data [0];

		public Decl GetDecl (CXCursor cursor)
		{
			// Null cursors, and cursors for references or expressions, give null rather than a
			// node.
			if (cursor.IsNull || !(cursor.IsDeclaration || cursor.IsTranslationUnit))
				return null;
			var handle = GetHandle (cursor);
			if (!decls.TryGetValue (handle, out var decl)) {
				decls [handle] = decl = CreateDecl (cursor);
				// The context is set before the node is first returned, so callers never see a
				// node without it.
				decl.AstContext = context;
			}
			return decl;
		}

		/// <summary>
		/// Exact kinds are matched before the FirstNamed to LastNamed range, so only the named
		/// kinds not listed fall to NamedDecl.
		/// </summary>
		Decl CreateDecl (CXCursor cursor) => cursor.DeclKind switch {
			CX_DeclKind_TranslationUnit => new TranslationUnitDecl (cursor),
			CX_DeclKind_Namespace => new NamespaceDecl (cursor),
			CX_DeclKind_LinkageSpec => new LinkageSpecDecl (cursor),
			CX_DeclKind_Enum => new EnumDecl (cursor),
			CX_DeclKind_Record => new RecordDecl (cursor),
			CX_DeclKind_CXXRecord or CX_DeclKind_ClassTemplateSpecialization or CX_DeclKind_ClassTemplatePartialSpecialization => new CXXRecordDecl (cursor),
			CX_DeclKind_Typedef => new TypedefDecl (cursor),
			CX_DeclKind_TypeAlias or CX_DeclKind_ObjCTypeParam => new TypedefNameDecl (cursor),
			CX_DeclKind_EnumConstant => new EnumConstantDecl (cursor),
			CX_DeclKind_Function => new FunctionDecl (cursor),
			CX_DeclKind_CXXMethod or CX_DeclKind_CXXConstructor or CX_DeclKind_CXXDestructor or CX_DeclKind_CXXConversion => new CXXMethodDecl (cursor),
			CX_DeclKind_Var => new VarDecl (cursor),
			CX_DeclKind_ParmVar => new ParmVarDecl (cursor),
			CX_DeclKind_Field or CX_DeclKind_ObjCIvar => new FieldDecl (cursor),
			CX_DeclKind_ObjCInterface => new ObjCInterfaceDecl (cursor),
			CX_DeclKind_ObjCProtocol => new ObjCProtocolDecl (cursor),
			CX_DeclKind_ObjCCategory => new ObjCCategoryDecl (cursor),
			CX_DeclKind_ObjCMethod => new ObjCMethodDecl (cursor),
			CX_DeclKind_ObjCProperty => new ObjCPropertyDecl (cursor),
			>= CX_DeclKind_FirstNamed and <= CX_DeclKind_LastNamed => new NamedDecl (cursor),
			_ => new Decl (cursor)
		};

		public Type GetType (CXType type)
		{
			if (type.kind == CXTypeKind.CXType_Invalid)
				return null;
			// Qualifiers are stripped before the lookup, so "const int" and "int" share one node.
			type = type.UnqualifiedType;
			var handle = GetHandle (type);
			if (!types.TryGetValue (handle, out var node)) {
				types [handle] = node = CreateType (type);
				node.AstContext = context;
			}
			return node;
		}

		Type CreateType (CXType type) => type.TypeClass switch {
			CX_TypeClass_Builtin => new BuiltinType (type),
			CX_TypeClass_Pointer => new PointerType (type),
			CX_TypeClass_BlockPointer => new BlockPointerType (type),
			CX_TypeClass_ObjCObjectPointer => new ObjCObjectPointerType (type),
			CX_TypeClass_FunctionProto => new FunctionProtoType (type),
			CX_TypeClass_FunctionNoProto => new FunctionNoProtoType (type),
			CX_TypeClass_Typedef => new TypedefType (type),
			CX_TypeClass_Elaborated => new ElaboratedType (type),
			CX_TypeClass_Record => new RecordType (type),
			CX_TypeClass_Enum => new EnumType (type),
			CX_TypeClass_Paren => new ParenType (type),
			CX_TypeClass_Attributed => new AttributedType (type),
			CX_TypeClass_ConstantArray => new ConstantArrayType (type),
			CX_TypeClass_IncompleteArray => new IncompleteArrayType (type),
			CX_TypeClass_ObjCObject => new ObjCObjectType (type),
			CX_TypeClass_ObjCInterface => new ObjCInterfaceType (type),
			CX_TypeClass_ObjCTypeParam => new ObjCTypeParamType (type),
			_ => new OtherType (type)
		};
	}
}
