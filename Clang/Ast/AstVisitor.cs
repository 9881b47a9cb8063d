/*
 * Dispatches visits over the Decl and Type hierarchies in two ways. AstVisitor relies on each
 * node's Accept calling the VisitX for its exact class, and the default bodies then climb the
 * chain, so overriding one method covers every subclass that no closer override intercepts.
 * RecursiveAstVisitor does not use Accept. It finds one-argument VisitX methods by reflection on
 * the visitor's runtime class and walks the children itself.
 */
using System.Collections.Generic;

namespace Clang.Ast {
	// Each VisitX calls its base class's VisitX, up to VisitNode; declaration contexts are visited
	// on Enter and Leave around their declarations.
	public partial class AstVisitor {
		/// <summary>
		/// The root of both chains. An override here sees every Decl and Type whose path upward is
		/// left at the defaults, including both the Enter and the Leave call of each container.
		/// </summary>
		public virtual void VisitNode (Node node) { }
		public virtual void VisitDecl (Decl decl) => VisitNode (decl);
		public virtual void VisitNamedDecl (NamedDecl decl) => VisitDecl (decl);
		/// <summary>
		/// VisitKind is dropped from here on, so VisitNamedDecl and everything above it run once
		/// for Enter and again for Leave of the same namespace.
		/// </summary>
		public virtual void VisitNamespaceDecl (NamespaceDecl decl, VisitKind visitKind) => VisitNamedDecl (decl);
		public virtual void VisitLinkageSpecDecl (LinkageSpecDecl decl, VisitKind visitKind) => VisitDecl (decl);
		public virtual void VisitTranslationUnitDecl (TranslationUnitDecl decl, VisitKind visitKind) => VisitDecl (decl);
		public virtual void VisitTypeDecl (TypeDecl decl) => VisitNamedDecl (decl);
		public virtual void VisitTagDecl (TagDecl decl, VisitKind visitKind) => VisitTypeDecl (decl);
		/// <summary>
		/// The kind is passed on to VisitTagDecl but no further, so VisitTypeDecl and above see
		/// each enum, record or class twice.
		/// </summary>
		public virtual void VisitEnumDecl (EnumDecl decl, VisitKind visitKind) => VisitTagDecl (decl, visitKind);
		public virtual void VisitRecordDecl (RecordDecl decl, VisitKind visitKind) => VisitTagDecl (decl, visitKind);
		public virtual void VisitCXXRecordDecl (CXXRecordDecl decl, VisitKind visitKind) => VisitRecordDecl (decl, visitKind);
		public virtual void VisitTypedefNameDecl (TypedefNameDecl decl) => VisitTypeDecl (decl);
		public virtual void VisitTypedefDecl (TypedefDecl decl) => VisitTypedefNameDecl (decl);
		public virtual void VisitValueDecl (ValueDecl decl) => VisitNamedDecl (decl);
		public virtual void VisitEnumConstantDecl (EnumConstantDecl decl) => VisitValueDecl (decl);
		public virtual void VisitDeclaratorDecl (DeclaratorDecl decl) => VisitValueDecl (decl);
		public virtual void VisitFieldDecl (FieldDecl decl) => VisitDeclaratorDecl (decl);
		public virtual void VisitVarDecl (VarDecl decl) => VisitDeclaratorDecl (decl);
		public virtual void VisitParmVarDecl (ParmVarDecl decl) => VisitVarDecl (decl);
		public virtual void VisitFunctionDecl (FunctionDecl decl, VisitKind visitKind) => VisitDeclaratorDecl (decl);
		public virtual void VisitCXXMethodDecl (CXXMethodDecl decl, VisitKind visitKind) => VisitFunctionDecl (decl, visitKind);
		public virtual void VisitObjCContainerDecl (ObjCContainerDecl decl, VisitKind visitKind) => VisitNamedDecl (decl);
		public virtual void VisitObjCInterfaceDecl (ObjCInterfaceDecl decl, VisitKind visitKind) => VisitObjCContainerDecl (decl, visitKind);
		public virtual void VisitObjCProtocolDecl (ObjCProtocolDecl decl, VisitKind visitKind) => VisitObjCContainerDecl (decl, visitKind);
		public virtual void VisitObjCCategoryDecl (ObjCCategoryDecl decl, VisitKind visitKind) => VisitObjCContainerDecl (decl, visitKind);
		public virtual void VisitObjCMethodDecl (ObjCMethodDecl decl, VisitKind visitKind) => VisitNamedDecl (decl);
		public virtual void VisitObjCPropertyDecl (ObjCPropertyDecl decl) => VisitNamedDecl (decl);
		/// <summary>
		/// No Type method takes a VisitKind, so each type reaches this point once per Accept.
		/// </summary>
		public virtual void VisitType (Type type) => VisitNode (type);
		public virtual void VisitBuiltinType (BuiltinType type) => VisitType (type);
		public virtual void VisitPointerType (PointerType type) => VisitType (type);
		public virtual void VisitBlockPointerType (BlockPointerType type) => VisitType (type);
		public virtual void VisitObjCObjectPointerType (ObjCObjectPointerType type) => VisitType (type);
		public virtual void VisitFunctionType (FunctionType type) => VisitType (type);
		public virtual void VisitFunctionProtoType (FunctionProtoType type) => VisitFunctionType (type);
		public virtual void VisitFunctionNoProtoType (FunctionNoProtoType type) => VisitFunctionType (type);
		public virtual void VisitTypedefType (TypedefType type) => VisitType (type);
		public virtual void VisitElaboratedType (ElaboratedType type) => VisitType (type);
		public virtual void VisitTagType (TagType type) => VisitType (type);
		public virtual void VisitRecordType (RecordType type) => VisitTagType (type);
		public virtual void VisitEnumType (EnumType type) => VisitTagType (type);
		public virtual void VisitParenType (ParenType type) => VisitType (type);
		public virtual void VisitAttributedType (AttributedType type) => VisitType (type);
		public virtual void VisitArrayType (ArrayType type) => VisitType (type);
		public virtual void VisitConstantArrayType (ConstantArrayType type) => VisitArrayType (type);
		public virtual void VisitIncompleteArrayType (IncompleteArrayType type) => VisitArrayType (type);
		public virtual void VisitObjCObjectType (ObjCObjectType type) => VisitType (type);
		public virtual void VisitObjCInterfaceType (ObjCInterfaceType type) => VisitObjCObjectType (type);
		public virtual void VisitObjCTypeParamType (ObjCTypeParamType type) => VisitType (type);
		public virtual void VisitOtherType (OtherType type) => VisitType (type);
	}

	// Walks declarations depth-first (into class template patterns as well), calling the public
	// one-argument VisitX of every class of each, from Decl down.
	public partial class RecursiveAstVisitor {
		/// <summary>
		/// Returns true for a null decl, which ends the recursion through TemplatedDecl for every
		/// decl that is not a class template.
		/// </summary>
		public virtual bool TraverseDecl (Decl decl)
		{
			if (decl == null)
				return true;
			// Pushes the runtime class and each base up to, but not including, Node; enumerating
			// the stack then yields them base first. For a CXXRecordDecl the order is Decl,
			// NamedDecl, TypeDecl, TagDecl, RecordDecl, CXXRecordDecl.
			var classes = new Stack<System.Type> ();
			for (var type = decl.GetType (); type != typeof (Node); type = type.BaseType)
				classes.Push (type);
			// GetType () is the visitor's runtime class, so public overloads declared in
			// subclasses are found. Only a method taking exactly that one class matches, so the
			// two-argument signatures that take a VisitKind never do, and a class with no match is
			// skipped by ?..
			foreach (var type in classes)
				GetType ().GetMethod ("Visit" + type.Name, new [] { type })?.Invoke (this, new object [] { decl });
			// Children come from Decls, so implicit, builtin, blacklisted and DeclFilter-rejected
			// decls are not walked; the value each child traversal returns is not checked.
			if (decl is IDeclContext context) {
				foreach (var child in context.Decls)
					TraverseDecl (child);
			}
			// A class template's pattern CXXRecordDecl is walked after the template's own
			// children, and this call's result becomes the whole method's result.
			return TraverseDecl (decl.TemplatedDecl);
		}

		/// <summary>
		/// Empty hook that the reflection lookup finds as the last call for each CXXRecordDecl;
		/// unlike AstVisitor's method of the same name, it gets no VisitKind.
		/// </summary>
		public virtual void VisitCXXRecordDecl (CXXRecordDecl decl) { }
	}
}
