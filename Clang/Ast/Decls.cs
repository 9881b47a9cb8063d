/*
 * Wraps libclang cursors, through ClangSharp.Interop, in a Decl hierarchy that mirrors Clang's
 * declaration classes. Each Decl keeps its CXCursor and the AstContext the NodeFactory gives it.
 * Apart from the name, the file name and the raw child list, its properties ask libclang again on
 * every read. Related declarations are resolved through AstContext.GetDecl, while every public
 * Decls enumeration and every Accept traversal goes through AstContext.GetDecls and its filters.
 * Accept picks the VisitX for the exact class, and declarations that contain others bracket their
 * children with Enter and Leave through AcceptDecls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClangSharp.Interop;
using Clang.Utils;

using static ClangSharp.Interop.CXCursorKind;

namespace Clang.Ast {
	public class Decl : Node {
		/// <summary>
		/// Null until first read. After that, the empty string records that the decl has no file,
		/// so libclang is not asked again.
		/// </summary>
		string fileName;
		/// <summary>
		/// Unfiltered children, built once on first use. Filtering happens later in
		/// AstContext.GetDecls, so a DeclFilter set after this list is built still applies.
		/// </summary>
		List<Decl> children;

		internal Decl (CXCursor cursor)
		{
			Cursor = cursor;
		}

		// Set by the NodeFactory.
		public AstContext AstContext { get; internal set; }

		public CXCursor Cursor { get; }

		/// <summary>
		/// Translated from libclang's declaration kind on every read; a kind with no same-named
		/// DeclKind member becomes Other.
		/// </summary>
		public DeclKind Kind => NodeFactory.GetDeclKind (Cursor.DeclKind);

		/// <summary>
		/// Uses the semantic parent, so an out-of-line member definition reports its class rather
		/// than the enclosing namespace. It is null when the parent maps to no IDeclContext.
		/// </summary>
		public IDeclContext DeclContext => AstContext.GetDecl<IDeclContext> (Cursor.SemanticParent);

		// Implicit declarations are left out of every IDeclContext.Decls.
		internal virtual bool IsImplicit => Cursor.IsInjectedClassName;

		public CXSourceLocation SourceLocation => Cursor.Location;

		// The full path of the file it is expanded in; null for builtins.
		internal string FileName {
			get {
				if (fileName == null) {
					// The expansion location places a decl produced by a macro in the file where
					// the macro is used.
					Cursor.Location.GetExpansionLocation (out var file, out _, out _, out _);
					// Path.GetFullPath makes the name absolute and normalized before Blacklist
					// compares it in GetDecls.
					fileName = file.Handle == IntPtr.Zero ? string.Empty : Path.GetFullPath (AstContext.ToString (file.Name));
				}
				return fileName.Length == 0 ? null : fileName;
			}
		}

		internal List<Decl> Children {
			get {
				if (children == null) {
					children = new List<Decl> ();
					// GetDecl (0) is the first declaration in this context, and NextDeclInContext
					// walks its siblings until it reaches a null cursor.
					for (var cursor = Cursor.GetDecl (0); !cursor.IsNull; cursor = cursor.NextDeclInContext)
						children.Add (AstContext.GetDecl<Decl> (cursor));
					// Cursors the factory turns into no Decl come back as null and are dropped
					// here.
					children.RemoveAll (decl => decl == null);
				}
				return children;
			}
		}

		// False for a location in no file (builtins, predefines).
		public bool TryGetPresumedLoc (out PresumedLoc loc)
		{
			// The presumed location follows #line directives; the column is not needed.
			Cursor.Location.GetPresumedLocation (out var fileName, out var line, out _);
			var name = AstContext.ToString (fileName);
			// Clang's pseudo-files, such as <built-in> and <command line>, are spelled with a
			// leading <, so they count as no location.
			loc = string.IsNullOrEmpty (name) || name.StartsWith ("<", StringComparison.Ordinal) ? null : new PresumedLoc (name, (int) line);
			return loc != null;
		}

		// Whether an availability attribute of any platform has this version ("10.0", "8").
		public bool IntroducedIn (string version) => HasAvailability (version, a => a.Introduced);

		public bool DeprecatedIn (string version) => HasAvailability (version, a => a.Deprecated);

		/// <summary>
		/// True when, for any platform, the version that get picks from the availability entry
		/// equals the text.
		/// </summary>
		bool HasAvailability (string text, Func<CXPlatformAvailability, CXVersion> get)
		{
			if (string.IsNullOrEmpty (text))
				return false;
			// Parts that fail to parse become -1, which never matches. Two zeros are appended so a
			// short text still has three parts: 10.0 gives [10, 0, 0, 0] and 8 gives [8, 0, 0].
			var parts = text.Split ('.').Select (p => int.TryParse (p, out var n) ? n : -1).Concat (new [] { 0, 0 }).ToArray ();
			var platforms = new CXPlatformAvailability [32];
			// libclang returns the total number of entries but fills at most the array's 32, so
			// the count is capped. Both messages are native strings and are released at once.
			var count = Math.Min (platforms.Length, Cursor.GetPlatformAvailability (out _, out var deprecatedMessage, out _, out var unavailableMessage, platforms));
			deprecatedMessage.Dispose ();
			unavailableMessage.Dispose ();
			var found = false;
			for (var i = 0; i < count; i++) {
				var version = get (platforms [i]);
				// A Major below zero means the attribute gives no such version. libclang reports a
				// missing minor or subminor as -1, which is read here as 0, so the text 8 matches
				// an attribute written 8 or 8.0 but not 8.1.
				found |= version.Major >= 0 && parts [0] == version.Major && parts [1] == Math.Max (version.Minor, 0) && parts [2] == Math.Max (version.Subminor, 0);
				// Every filled entry is released, which is why the loop runs to the end instead of
				// stopping at the first match.
				platforms [i].Dispose ();
			}
			return found;
		}

		// This module (with -fmodules) or one of its submodules.
		public bool InModule (string module)
		{
			Cursor.Location.GetExpansionLocation (out var file, out _, out _, out _);
			// With no file, or no module owning it, the name stays empty and never matches.
			var owner = file.Handle == IntPtr.Zero ? default : AstContext.TranslationUnit.GetModuleForFile (file);
			var name = owner.Handle == IntPtr.Zero ? "" : AstContext.ToString (owner.FullName) + ".";
			// Appending a dot to both sides makes the prefix test match whole module names. For
			// Foundation, the owners Foundation. and Foundation.NSArray. match, but
			// FoundationExtras. does not.
			return name.StartsWith (module + ".", StringComparison.Ordinal);
		}

		// The CXXRecordDecl of a class template.
		internal Decl TemplatedDecl => Cursor.Kind == CXCursor_ClassTemplate ? AstContext.GetDecl<Decl> (Cursor.TemplatedDecl) : null;

		/// <summary>
		/// Enter is sent before any child is accepted and Leave after the last one, so a visitor
		/// can keep a stack of open containers. Children pass through GetDecls and their own
		/// Accept, so each reaches its most specific VisitX.
		/// </summary>
		protected void AcceptDecls (AstVisitor visitor, Action<VisitKind> visit)
		{
			visit (VisitKind.Enter);
			foreach (var decl in AstContext.GetDecls (this))
				decl.Accept (visitor);
			visit (VisitKind.Leave);
		}

		/// <summary>
		/// A negative count from libclang gives an empty list. Cursors that resolve to no T are
		/// dropped, so the list can be shorter than count. These lists bypass GetDecls and its
		/// filters, and each read builds a new list.
		/// </summary>
		protected IReadOnlyList<T> GetList<T> (int count, Func<uint, CXCursor> getter) where T : Decl =>
			Enumerable.Range (0, Math.Max (0, count)).Select (i => AstContext.GetDecl<T> (getter ((uint) i))).Where (decl => decl != null).ToList ();

		protected QualType GetQualType (CXType type) => new QualType (AstContext, type);

		public override void Accept (AstVisitor visitor) => visitor.VisitDecl (this);

		/// <summary>
		/// Kind followed by the name, e.g. Function puts; a decl with no name leaves a trailing
		/// space.
		/// </summary>
		public override string ToString () => Kind + " " + (this as NamedDecl)?.Name;
	}

	public class NamedDecl : Decl {
		internal NamedDecl (CXCursor cursor) : base (cursor)
		{
			var name = AstContext.ToString (cursor.Spelling);
			// Here AstContext resolves to the static ToString, which disposes the string, so this
			// runs before the factory sets the AstContext property. A tag that Clang names only
			// through a typedef, as in typedef struct { ... } Point;, gets no Name; the typedef is
			// reached through TagDecl.TypedefNameForAnonDecl.
			if (!string.IsNullOrEmpty (name) && !cursor.IsAnonymous && cursor.TypedefNameForAnonDecl.IsNull)
				Name = name;
		}

		// Null when anonymous; an Objective-C method's is its selector.
		public string Name { get; }

		/// <summary>
		/// Null whenever Name is null, so anonymous decls have neither name.
		/// </summary>
		public string QualifiedName => Name == null ? null : AstContext.ToString (Cursor.QualifiedName);

		public string NameForMatching (bool qualified) => qualified ? QualifiedName : Name;

		public override void Accept (AstVisitor visitor) => visitor.VisitNamedDecl (this);
	}

	public class NamespaceDecl : NamedDecl, IDeclContext {
		internal NamespaceDecl (CXCursor cursor) : base (cursor) { }

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitNamespaceDecl (this, kind));
	}

	public class LinkageSpecDecl : Decl, IDeclContext {
		internal LinkageSpecDecl (CXCursor cursor) : base (cursor) { }

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitLinkageSpecDecl (this, kind));
	}

	public class TranslationUnitDecl : Decl, IDeclContext {
		internal TranslationUnitDecl (CXCursor cursor) : base (cursor) { }

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		// Applies to every Decls enumeration (and Accept traversal) of this translation unit.
		public Func<Decl, bool> DeclFilter { get; set; }

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitTranslationUnitDecl (this, kind));
	}

	public class TypeDecl : NamedDecl {
		internal TypeDecl (CXCursor cursor) : base (cursor) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitTypeDecl (this);
	}

	public class TagDecl : TypeDecl, IDeclContext {
		internal TagDecl (CXCursor cursor) : base (cursor) { }

		/// <summary>
		/// Every cursor kind other than struct, union and enum maps to Class, including class
		/// templates and their specializations.
		/// </summary>
		public TagDeclKind TagKind => Cursor.Kind switch {
			CXCursor_StructDecl => TagDeclKind.Struct,
			CXCursor_UnionDecl => TagDeclKind.Union,
			CXCursor_EnumDecl => TagDeclKind.Enum,
			_ => TagDeclKind.Class
		};

		/// <summary>
		/// False for a forward declaration such as struct S;.
		/// </summary>
		public bool IsCompleteDefinition => Cursor.IsCompleteDefinition;

		/// <summary>
		/// Null unless the cursor names a typedef that maps to a TypedefNameDecl.
		/// </summary>
		public TypedefNameDecl TypedefNameForAnonDecl => AstContext.GetDecl<TypedefNameDecl> (Cursor.TypedefNameForAnonDecl);

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitTagDecl (this, kind));
	}

	public class EnumDecl : TagDecl {
		internal EnumDecl (CXCursor cursor) : base (cursor) { }

		public QualType IntegerQualType => GetQualType (Cursor.EnumDecl_IntegerType);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitEnumDecl (this, kind));
	}

	public class RecordDecl : TagDecl {
		internal RecordDecl (CXCursor cursor) : base (cursor) { }

		// Not filtered.
		public IReadOnlyList<FieldDecl> Fields => GetList<FieldDecl> (Cursor.NumFields, Cursor.GetField);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitRecordDecl (this, kind));
	}

	// QualType is without the ElaboratedType sugar Clang 16+ wraps it in.
	public record CXXBaseSpecifier (QualType QualType);

	public class CXXRecordDecl : RecordDecl {
		internal CXXRecordDecl (CXCursor cursor) : base (cursor) { }

		/// <summary>
		/// A negative count from libclang becomes 0, so BaseSpecifiers then yields nothing.
		/// </summary>
		public int NumBases => Math.Max (0, Cursor.NumBases);

		public IEnumerable<CXXBaseSpecifier> BaseSpecifiers {
			get {
				for (var i = 0; i < NumBases; i++) {
					var type = GetQualType (Cursor.GetBase ((uint) i).Type);
					// Only one ElaboratedType layer is removed; any other base type is passed on
					// unchanged. The sequence is lazy and asks libclang again on each enumeration.
					yield return new CXXBaseSpecifier (type.Type is ElaboratedType elaborated ? elaborated.NamedQualType : type);
				}
			}
		}

		/// <summary>
		/// Uses GetList rather than GetDecls, so methods are not filtered by IsImplicit, file or
		/// DeclFilter.
		/// </summary>
		public IEnumerable<CXXMethodDecl> Methods => GetList<CXXMethodDecl> (Cursor.NumMethods, Cursor.GetMethod);

		public bool IsDerivedFrom (CXXRecordDecl baseDecl)
		{
			// Each base is made canonical to see through typedefs and sugar, then compared by
			// canonical cursor handle, so any redeclaration of the same class matches. A base
			// whose canonical type is not a RecordType is skipped; otherwise the search recurses.
			// With C : B and B : A, C.IsDerivedFrom (A) fails on B, then B.IsDerivedFrom (A)
			// matches A. A null baseDecl never matches, so the result is false.
			return BaseSpecifiers.Any (specifier => (specifier.QualType.CanonicalQualType.Type as RecordType)?.Decl is CXXRecordDecl record &&
				(baseDecl != null && NodeFactory.GetHandle (record.Cursor.CanonicalCursor) == NodeFactory.GetHandle (baseDecl.Cursor.CanonicalCursor) || record.IsDerivedFrom (baseDecl)));
		}

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitCXXRecordDecl (this, kind));
	}

	public class TypedefNameDecl : TypeDecl {
		internal TypedefNameDecl (CXCursor cursor) : base (cursor) { }

		public QualType UnderlyingQualType => GetQualType (Cursor.TypedefDeclUnderlyingType);

		public override void Accept (AstVisitor visitor) => visitor.VisitTypedefNameDecl (this);
	}

	public class TypedefDecl : TypedefNameDecl {
		internal TypedefDecl (CXCursor cursor) : base (cursor) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitTypedefDecl (this);
	}

	public class ValueDecl : NamedDecl {
		internal ValueDecl (CXCursor cursor) : base (cursor) { }

		public QualType QualType => GetQualType (Cursor.Type);

		public override void Accept (AstVisitor visitor) => visitor.VisitValueDecl (this);
	}

	public class EnumConstantDecl : ValueDecl {
		internal EnumConstantDecl (CXCursor cursor) : base (cursor) { }

		public long Value => Cursor.EnumConstantDeclValue;

		public ulong UnsignedValue => Cursor.EnumConstantDeclUnsignedValue;

		public bool IsUnsigned => Cursor.IsUnsigned;

		public override void Accept (AstVisitor visitor) => visitor.VisitEnumConstantDecl (this);
	}

	public class DeclaratorDecl : ValueDecl {
		internal DeclaratorDecl (CXCursor cursor) : base (cursor) { }

		/// <summary>
		/// Checks only the storage class; CXXMethodDecl.IsInstance reads the method's own static
		/// flag instead.
		/// </summary>
		public bool IsStatic => Cursor.StorageClass == CX_StorageClass.CX_SC_Static;

		public override void Accept (AstVisitor visitor) => visitor.VisitDeclaratorDecl (this);
	}

	public class FieldDecl : DeclaratorDecl {
		internal FieldDecl (CXCursor cursor) : base (cursor) { }

		public bool IsBitField => Cursor.IsBitField;

		public int BitWidth => Cursor.FieldDeclBitWidth;

		public override void Accept (AstVisitor visitor) => visitor.VisitFieldDecl (this);
	}

	public class VarDecl : DeclaratorDecl {
		internal VarDecl (CXCursor cursor) : base (cursor) { }

		public bool IsExtern => Cursor.StorageClass == CX_StorageClass.CX_SC_Extern;

		public override void Accept (AstVisitor visitor) => visitor.VisitVarDecl (this);
	}

	public class ParmVarDecl : VarDecl {
		internal ParmVarDecl (CXCursor cursor) : base (cursor) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitParmVarDecl (this);
	}

	public class FunctionDecl : DeclaratorDecl, IDeclContext {
		internal FunctionDecl (CXCursor cursor) : base (cursor) { }

		public QualType ReturnQualType => GetQualType (Cursor.ResultType);

		/// <summary>
		/// Declared parameters only; the ... of a variadic function is not an entry and is reported
		/// by IsVariadic.
		/// </summary>
		public IReadOnlyList<ParmVarDecl> Parameters => GetList<ParmVarDecl> (Cursor.NumArguments, Cursor.GetArgument);

		public bool IsVariadic => Cursor.IsVariadic;

		public bool IsExternC => Cursor.IsExternC;

		public bool IsInline => Cursor.IsFunctionInlined;

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitFunctionDecl (this, kind));
	}

	public class CXXMethodDecl : FunctionDecl {
		internal CXXMethodDecl (CXCursor cursor) : base (cursor) { }

		public bool IsVirtual => Cursor.CXXMethod_IsVirtual;

		public bool IsInstance => !Cursor.CXXMethod_IsStatic;

		// Implicitly declared special members are defaulted and located at their class name.
		internal override bool IsImplicit => Cursor.CXXMethod_IsDefaulted && Cursor.Extent.Start.Equals (Cursor.Location);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitCXXMethodDecl (this, kind));
	}

	public abstract class ObjCContainerDecl : NamedDecl, IDeclContext {
		internal ObjCContainerDecl (CXCursor cursor) : base (cursor) { }

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		/// <summary>
		/// Built on the filtered Decls, so the accessors Clang declares for properties are not
		/// listed.
		/// </summary>
		public IEnumerable<ObjCMethodDecl> Methods => Decls.OfType<ObjCMethodDecl> ();

		public IEnumerable<ObjCPropertyDecl> Properties => Decls.OfType<ObjCPropertyDecl> ();

		/// <summary>
		/// Unlike Methods and Properties, this list bypasses GetDecls filtering.
		/// </summary>
		public IReadOnlyList<ObjCProtocolDecl> Protocols => GetList<ObjCProtocolDecl> (Cursor.NumProtocols, Cursor.GetProtocol);

		// False for forward declarations (@class Foo; @protocol P;).
		public virtual bool IsDefinition () => Cursor.IsThisDeclarationADefinition;

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitObjCContainerDecl (this, kind));
	}

	public class ObjCInterfaceDecl : ObjCContainerDecl {
		internal ObjCInterfaceDecl (CXCursor cursor) : base (cursor) { }

		/// <summary>
		/// Null unless that sub-declaration resolves to an ObjCInterfaceDecl.
		/// </summary>
		public ObjCInterfaceDecl SuperClass => AstContext.GetDecl<ObjCInterfaceDecl> (Cursor.GetSubDecl (2));

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitObjCInterfaceDecl (this, kind));
	}

	public class ObjCProtocolDecl : ObjCContainerDecl {
		internal ObjCProtocolDecl (CXCursor cursor) : base (cursor) { }

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitObjCProtocolDecl (this, kind));
	}

	public class ObjCCategoryDecl : ObjCContainerDecl {
		internal ObjCCategoryDecl (CXCursor cursor) : base (cursor) { }

		/// <summary>
		/// Null unless that sub-declaration resolves to an ObjCInterfaceDecl.
		/// </summary>
		public ObjCInterfaceDecl ClassInterface => AstContext.GetDecl<ObjCInterfaceDecl> (Cursor.GetSubDecl (0));

		public bool IsClassExtension => Cursor.IsClassExtension;

		/// <summary>
		/// A category has no forward declaration, so this returns true without asking libclang.
		/// </summary>
		public override bool IsDefinition () => true;

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitObjCCategoryDecl (this, kind));
	}

	public class ObjCMethodDecl : NamedDecl, IDeclContext {
		internal ObjCMethodDecl (CXCursor cursor) : base (cursor) { }

		/// <summary>
		/// An Objective-C method's name is its selector, e.g. initWithFrame:, so both properties
		/// return the same string.
		/// </summary>
		public string Selector => Name;

		public bool IsClassMethod => Cursor.Kind == CXCursor_ObjCClassMethodDecl;

		/// <summary>
		/// Any cursor that is not a class method counts as an instance method.
		/// </summary>
		public bool IsInstanceMethod => !IsClassMethod;

		public QualType ReturnQualType => GetQualType (Cursor.ResultType);

		public IReadOnlyList<ParmVarDecl> Parameters => GetList<ParmVarDecl> (Cursor.NumArguments, Cursor.GetArgument);

		public bool IsOptional => Cursor.IsObjCOptional;

		public bool IsVariadic => Cursor.IsVariadic;

		// The accessors Clang declares for a property are located at the property's name.
		internal override bool IsImplicit => Cursor.IsPropertyAccessor && Cursor.Extent.Start.Equals (Cursor.Location);

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitObjCMethodDecl (this, kind));
	}

	// Clang's ObjCPropertyAttribute::Kind.
	[Flags]
	public enum ObjCPropertyAttributeKind {
		NoAttr = 0,
		ReadOnly = 0x1,
		Getter = 0x2,
		Assign = 0x4,
		ReadWrite = 0x8,
		Retain = 0x10,
		Copy = 0x20,
		NonAtomic = 0x40,
		Setter = 0x80,
		Atomic = 0x100,
		Weak = 0x200,
		Strong = 0x400,
		/// <summary>
		/// Values 0x1 to 0x800 equal those of libclang's CXObjCPropertyAttrKind, which
		/// WrittenAttributes relies on. libclang puts its class flag at 0x1000, where this enum has
		/// Nullability.
		/// </summary>
		UnsafeUnretained = 0x800,
		Nullability = 0x1000,
		NullResettable = 0x2000,
		Class = 0x4000,
		Direct = 0x8000
	}

	public class ObjCPropertyDecl : NamedDecl {
		internal ObjCPropertyDecl (CXCursor cursor) : base (cursor) { }

		public QualType QualType => GetQualType (Cursor.Type);

		// As written plus those Clang infers (Atomic, Strong, ...).
		public ObjCPropertyAttributeKind Attributes => (ObjCPropertyAttributeKind) Cursor.GetPropertyAttributes ();

		public ObjCPropertyAttributeKind WrittenAttributes {
			get {
				// The attributes as libclang reports them from the source; the reserved argument
				// is passed as 0.
				var written = (int) Cursor.GetObjCPropertyAttributes (0);
				// Keeps only the bits whose values match in both enums.
				var kind = (ObjCPropertyAttributeKind) (written & 0xfff);
				// Moves libclang's class flag to this enum's Class bit.
				if ((written & (int) CXObjCPropertyAttrKind.CXObjCPropertyAttr_class) != 0)
					kind |= ObjCPropertyAttributeKind.Class;
				// libclang gives no written flag for nullability, null_resettable or direct, so
				// those bits are taken from Attributes.
				return kind | (Attributes & (ObjCPropertyAttributeKind.Nullability | ObjCPropertyAttributeKind.NullResettable | ObjCPropertyAttributeKind.Direct));
			}
		}

		/// <summary>
		/// Read from Attributes, so it also reflects attributes Clang inferred, not only those
		/// written.
		/// </summary>
		public bool IsReadOnly => (Attributes & ObjCPropertyAttributeKind.ReadOnly) != 0;

		public bool IsClassProperty => (Attributes & ObjCPropertyAttributeKind.Class) != 0;

		public bool IsOptional => Cursor.IsObjCOptional;

		public string GetterName => AstContext.ToString (Cursor.ObjCPropertyGetterName);

		/// <summary>
		/// Null for a readonly property, which has no setter.
		/// </summary>
		public string SetterName => IsReadOnly ? null : AstContext.ToString (Cursor.ObjCPropertySetterName);

		public override void Accept (AstVisitor visitor) => visitor.VisitObjCPropertyDecl (this);
	}
}
