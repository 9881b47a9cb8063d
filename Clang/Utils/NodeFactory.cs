using System;
using System.Collections.Generic;
using ClangSharp.Interop;
using Clang.Ast;

using static ClangSharp.Interop.CX_DeclKind;
using static ClangSharp.Interop.CX_TypeClass;

using Type = Clang.Ast.Type;

namespace Clang.Utils {
	/// <summary>
	/// Creates the managed node of a native declaration or type of one translation unit, once:
	/// the same Clang Decl (or unqualified Type) always gives the same node.
	/// </summary>
	public sealed class NodeFactory {
		static readonly Dictionary<CX_DeclKind, DeclKind> declKinds = MapByName<CX_DeclKind, DeclKind> ("CX_DeclKind_");
		static readonly Dictionary<CXTypeKind, BuiltinTypeKind> builtinKinds = MapByName<CXTypeKind, BuiltinTypeKind> ("CXType_");

		readonly AstContext context;
		readonly Dictionary<IntPtr, Decl> decls = new Dictionary<IntPtr, Decl> ();
		readonly Dictionary<IntPtr, Type> types = new Dictionary<IntPtr, Type> ();

		internal NodeFactory (AstContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// Maps the members of a ClangSharp enum (aliases included) to the same-named members of ours.
		/// </summary>
		static Dictionary<TNative, TManaged> MapByName<TNative, TManaged> (string prefix) where TNative : struct, Enum where TManaged : struct, Enum
		{
			var map = new Dictionary<TNative, TManaged> ();
			foreach (var name in Enum.GetNames<TNative> ()) {
				if (Enum.TryParse<TManaged> (name.Substring (prefix.Length), out var value))
					map [Enum.Parse<TNative> (name)] = value;
			}
			return map;
		}

		internal static DeclKind GetDeclKind (CX_DeclKind kind) => declKinds.TryGetValue (kind, out var value) ? value : DeclKind.Other;

		internal static BuiltinTypeKind GetBuiltinTypeKind (CXTypeKind kind) => builtinKinds.TryGetValue (kind, out var value) ? value : BuiltinTypeKind.Other;

		internal static unsafe IntPtr GetHandle (CXCursor cursor) => (IntPtr) cursor.data [0];

		internal static unsafe IntPtr GetHandle (CXType type) => (IntPtr) type.data [0];

		public Decl GetDecl (CXCursor cursor)
		{
			if (cursor.IsNull || !(cursor.IsDeclaration || cursor.IsTranslationUnit))
				return null;
			var handle = GetHandle (cursor);
			if (!decls.TryGetValue (handle, out var decl))
				decls [handle] = decl = CreateDecl (cursor);
			return decl;
		}

		Decl CreateDecl (CXCursor cursor)
		{
			switch (cursor.DeclKind) {
			case CX_DeclKind_TranslationUnit: return new TranslationUnitDecl (context, cursor);
			case CX_DeclKind_Namespace: return new NamespaceDecl (context, cursor);
			case CX_DeclKind_LinkageSpec: return new LinkageSpecDecl (context, cursor);
			case CX_DeclKind_Enum: return new EnumDecl (context, cursor);
			case CX_DeclKind_Record: return new RecordDecl (context, cursor);
			case CX_DeclKind_CXXRecord:
			case CX_DeclKind_ClassTemplateSpecialization:
			case CX_DeclKind_ClassTemplatePartialSpecialization: return new CXXRecordDecl (context, cursor);
			case CX_DeclKind_Typedef: return new TypedefDecl (context, cursor);
			case CX_DeclKind_TypeAlias:
			case CX_DeclKind_ObjCTypeParam: return new TypedefNameDecl (context, cursor);
			case CX_DeclKind_EnumConstant: return new EnumConstantDecl (context, cursor);
			case CX_DeclKind_Function: return new FunctionDecl (context, cursor);
			case CX_DeclKind_CXXMethod:
			case CX_DeclKind_CXXConstructor:
			case CX_DeclKind_CXXDestructor:
			case CX_DeclKind_CXXConversion: return new CXXMethodDecl (context, cursor);
			case CX_DeclKind_Var: return new VarDecl (context, cursor);
			case CX_DeclKind_ParmVar: return new ParmVarDecl (context, cursor);
			case CX_DeclKind_Field:
			case CX_DeclKind_ObjCIvar: return new FieldDecl (context, cursor);
			case CX_DeclKind_ObjCInterface: return new ObjCInterfaceDecl (context, cursor);
			case CX_DeclKind_ObjCProtocol: return new ObjCProtocolDecl (context, cursor);
			case CX_DeclKind_ObjCCategory: return new ObjCCategoryDecl (context, cursor);
			case CX_DeclKind_ObjCMethod: return new ObjCMethodDecl (context, cursor);
			case CX_DeclKind_ObjCProperty: return new ObjCPropertyDecl (context, cursor);
			}
			if (cursor.DeclKind >= CX_DeclKind_FirstNamed && cursor.DeclKind <= CX_DeclKind_LastNamed)
				return new NamedDecl (context, cursor);
			return new Decl (context, cursor);
		}

		public Type GetType (CXType type)
		{
			if (type.kind == CXTypeKind.CXType_Invalid)
				return null;
			type = type.UnqualifiedType;
			var handle = GetHandle (type);
			if (!types.TryGetValue (handle, out var node))
				types [handle] = node = CreateType (type);
			return node;
		}

		Type CreateType (CXType type)
		{
			switch (type.TypeClass) {
			case CX_TypeClass_Builtin: return new BuiltinType (context, type);
			case CX_TypeClass_Pointer: return new PointerType (context, type);
			case CX_TypeClass_BlockPointer: return new BlockPointerType (context, type);
			case CX_TypeClass_ObjCObjectPointer: return new ObjCObjectPointerType (context, type);
			case CX_TypeClass_FunctionProto: return new FunctionProtoType (context, type);
			case CX_TypeClass_FunctionNoProto: return new FunctionNoProtoType (context, type);
			case CX_TypeClass_Typedef: return new TypedefType (context, type);
			case CX_TypeClass_Elaborated: return new ElaboratedType (context, type);
			case CX_TypeClass_Record: return new RecordType (context, type);
			case CX_TypeClass_Enum: return new EnumType (context, type);
			case CX_TypeClass_Paren: return new ParenType (context, type);
			case CX_TypeClass_Attributed: return new AttributedType (context, type);
			case CX_TypeClass_ConstantArray: return new ConstantArrayType (context, type);
			case CX_TypeClass_IncompleteArray: return new IncompleteArrayType (context, type);
			case CX_TypeClass_ObjCObject: return new ObjCObjectType (context, type);
			case CX_TypeClass_ObjCInterface: return new ObjCInterfaceType (context, type);
			case CX_TypeClass_ObjCTypeParam: return new ObjCTypeParamType (context, type);
			default: return new OtherType (context, type);
			}
		}
	}
}
