/*
 * Holds what the Decl and Type classes share: the Node root with its Accept dispatch, the
 * IDeclContext contract with a typed filter over it, the visit and kind enums, and AstContext.
 * AstContext owns the libclang translation unit and the NodeFactory that turns cursors and types
 * into nodes. It also applies the filters that every Decls enumeration goes through.
 */
using System.Collections.Generic;
using System.Linq;
using ClangSharp.Interop;
using Clang.Utils;

namespace Clang.Ast {
	// Only get-only properties and non-generic methods belong here: the bootstrap's CxxBinder reflects over it.
	public interface IDeclContext {
		IEnumerable<Decl> Decls { get; }
	}

	public static class DeclContextExtensions {
		/// <summary>
		/// Filters by runtime class after GetDecls has already filtered, so implicit and rejected
		/// decls never appear here.
		/// </summary>
		public static IEnumerable<T> Decls<T> (this IDeclContext context) where T : Decl => context.Decls.OfType<T> ();
	}

	public enum VisitKind {
		Enter,
		Leave
	}

	public enum TagDeclKind {
		Struct,
		Union,
		Class,
		Enum
	}

	// Mapped by name from CX_DeclKind; any other is Other.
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

	public abstract class Node {
		public abstract void Accept (AstVisitor visitor);
	}

	public sealed class AstContext {
		internal readonly CXTranslationUnit TranslationUnit;
		internal readonly NodeFactory NodeFactory;
		internal readonly TranslationUnitDecl TranslationUnitDecl;

		/// <summary>
		/// The factory is built before the root lookup because it is handed this context. The cast
		/// throws if the root cursor maps to anything other than a TranslationUnitDecl.
		/// </summary>
		internal AstContext (CXTranslationUnit translationUnit)
		{
			TranslationUnit = translationUnit;
			NodeFactory = new NodeFactory (this);
			TranslationUnitDecl = (TranslationUnitDecl) NodeFactory.GetDecl (translationUnit.Cursor);
		}

		public SourceManager SourceManager { get; } = new SourceManager ();

		internal T GetDecl<T> (CXCursor cursor) where T : class => NodeFactory.GetDecl (cursor) as T;

		// Without implicit and builtin decls and those Blacklist or DeclFilter reject.
		internal IEnumerable<Decl> GetDecls (Decl context)
		{
			// With no DeclFilter, the last test becomes null != false, which lets the decl
			// through, so only an explicit false rejects it. FileName is null for builtins, so
			// they drop out here.
			foreach (var decl in context.Children) {
				if (!decl.IsImplicit && decl.FileName != null && Blacklist.IsAllowed (decl.FileName) && TranslationUnitDecl.DeclFilter?.Invoke (decl) != false)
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
