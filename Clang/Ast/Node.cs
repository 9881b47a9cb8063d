using System;
using System.Collections.Generic;
using System.Linq;
using ClangSharp.Interop;
using Clang.Utils;

namespace Clang.Ast {
	public interface INativeObject {
		IntPtr Handle { get; }
	}

	/// <summary>
	/// A declaration that holds other declarations. Only get-only properties and non-generic
	/// methods belong here: the bootstrap's CxxBinder reflects over this interface.
	/// </summary>
	public interface IDeclContext {
		IEnumerable<Decl> Decls { get; }
	}

	public static class DeclContextExtensions {
		public static IEnumerable<T> Decls<T> (this IDeclContext context) where T : Decl
		{
			return context.Decls.OfType<T> ();
		}
	}

	public enum VisitKind {
		Enter,
		Leave
	}

	public enum TagDeclKind {
		Struct,
		Interface,
		Union,
		Class,
		Enum
	}

	/// <summary>
	/// The Clang declaration kinds this binding models; any other kind is Other.
	/// </summary>
	public enum DeclKind {
		Other,
		TranslationUnit,
		Namespace,
		LinkageSpec,
		Enum,
		Record,
		CXXRecord,
		ClassTemplateSpecialization,
		ClassTemplatePartialSpecialization,
		ClassTemplate,
		EnumConstant,
		Function,
		CXXMethod,
		CXXConstructor,
		CXXDestructor,
		CXXConversion,
		Var,
		ParmVar,
		Field,
		ObjCIvar,
		Typedef,
		TypeAlias,
		ObjCTypeParam,
		ObjCInterface,
		ObjCProtocol,
		ObjCCategory,
		ObjCMethod,
		ObjCProperty,
		Import
	}

	/// <summary>
	/// The native objects of the AST nodes are the Clang Decl and Type pointers.
	/// </summary>
	public abstract class Node : INativeObject {
		protected Node (IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; }

		public abstract void Accept (AstVisitor visitor);
	}

	/// <summary>
	/// One parsed or loaded translation unit: its nodes, its source manager and the filtering of
	/// the declarations it hands on.
	/// </summary>
	public sealed class AstContext {
		internal AstContext (CXTranslationUnit translationUnit)
		{
			TranslationUnit = translationUnit;
			NodeFactory = new NodeFactory (this);
			TranslationUnitDecl = (TranslationUnitDecl) NodeFactory.GetDecl (translationUnit.Cursor);
		}

		public CXTranslationUnit TranslationUnit { get; }

		public NodeFactory NodeFactory { get; }

		public SourceManager SourceManager { get; } = new SourceManager ();

		public TranslationUnitDecl TranslationUnitDecl { get; }

		/// <summary>
		/// The child declarations of a declaration context, without implicit and builtin ones,
		/// those outside Blacklist.AllowedDirectories, and those the TU's DeclFilter rejects.
		/// </summary>
		internal IEnumerable<Decl> GetDecls (Decl context)
		{
			foreach (var decl in context.Children) {
				if (decl.IsImplicit || decl.FileName == null || !Blacklist.IsAllowed (decl.FileName))
					continue;
				var filter = TranslationUnitDecl.DeclFilter;
				if (filter == null || filter (decl))
					yield return decl;
			}
		}

		internal static string ToString (CXString value)
		{
			using (value)
				return value.ToString ();
		}
	}
}
