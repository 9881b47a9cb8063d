using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClangSharp.Interop;

using static ClangSharp.Interop.CXCursorKind;

namespace Clang.Ast {
	/// <summary>
	/// The availability of a declaration on one platform (from its availability attributes).
	/// </summary>
	public sealed class PlatformAvailability {
		public string Platform { get; internal set; }
		public Version Introduced { get; internal set; }
		public Version Deprecated { get; internal set; }
		public Version Obsoleted { get; internal set; }
		public bool IsUnavailable { get; internal set; }
		public string Message { get; internal set; }
	}

	public class Decl : Node {
		string fileName;
		List<Decl> children;
		PlatformAvailability [] availability;
		bool isDeprecated, isUnavailable;

		internal Decl (AstContext context, CXCursor cursor) : base (Utils.NodeFactory.GetHandle (cursor))
		{
			AstContext = context;
			Cursor = cursor;
		}

		public AstContext AstContext { get; }

		public CXCursor Cursor { get; }

		public DeclKind Kind => Utils.NodeFactory.GetDeclKind (Cursor.DeclKind);

		public IDeclContext DeclContext => AstContext.NodeFactory.GetDecl (Cursor.SemanticParent) as IDeclContext;

		/// <summary>
		/// Implicit declarations (implicit property accessors, implicit C++ members, injected
		/// class names) are left out of every IDeclContext.Decls.
		/// </summary>
		public virtual bool IsImplicit => Cursor.IsInjectedClassName;

		public SourceLocation SourceLocation => new SourceLocation (Cursor.Location);

		/// <summary>
		/// The full path of the file the declaration is expanded in; null for builtins.
		/// </summary>
		internal string FileName {
			get {
				if (fileName == null) {
					Cursor.Location.GetExpansionLocation (out var file, out _, out _, out _);
					fileName = file.Handle == IntPtr.Zero ? string.Empty : Path.GetFullPath (AstContext.ToString (file.Name));
				}
				return fileName.Length == 0 ? null : fileName;
			}
		}

		/// <summary>
		/// The declarations of a declaration context, unfiltered (in one walk of Clang's list).
		/// </summary>
		internal List<Decl> Children {
			get {
				if (children == null) {
					children = new List<Decl> ();
					for (var cursor = Cursor.GetDecl (0); !cursor.IsNull; cursor = cursor.NextDeclInContext) {
						if (AstContext.NodeFactory.GetDecl (cursor) is Decl decl)
							children.Add (decl);
					}
				}
				return children;
			}
		}

		public bool TryGetPresumedLoc (out PresumedLoc loc)
		{
			loc = AstContext.SourceManager.GetPresumedLoc (SourceLocation);
			return loc != null;
		}

		/// <summary>
		/// The full name of the module that owns the declaration's file (with -fmodules).
		/// </summary>
		public string ModuleName {
			get {
				Cursor.Location.GetExpansionLocation (out var file, out _, out _, out _);
				var module = file.Handle == IntPtr.Zero ? default : AstContext.TranslationUnit.GetModuleForFile (file);
				return module.Handle == IntPtr.Zero ? null : AstContext.ToString (module.FullName);
			}
		}

		public IReadOnlyList<PlatformAvailability> Availability {
			get {
				if (availability == null)
					LoadAvailability ();
				return availability;
			}
		}

		public bool IsDeprecated {
			get {
				if (availability == null)
					LoadAvailability ();
				return isDeprecated;
			}
		}

		public bool IsUnavailable {
			get {
				if (availability == null)
					LoadAvailability ();
				return isUnavailable;
			}
		}

		void LoadAvailability ()
		{
			var platforms = new CXPlatformAvailability [32];
			var count = Math.Min (platforms.Length, Cursor.GetPlatformAvailability (out isDeprecated, out var deprecatedMessage, out isUnavailable, out var unavailableMessage, platforms));
			deprecatedMessage.Dispose ();
			unavailableMessage.Dispose ();
			availability = new PlatformAvailability [count];
			for (var i = 0; i < count; i++) {
				availability [i] = new PlatformAvailability {
					Platform = platforms [i].Platform.ToString (),
					Introduced = ToVersion (platforms [i].Introduced),
					Deprecated = ToVersion (platforms [i].Deprecated),
					Obsoleted = ToVersion (platforms [i].Obsoleted),
					IsUnavailable = platforms [i].Unavailable != 0,
					Message = platforms [i].Message.ToString (),
				};
				platforms [i].Dispose ();
			}
		}

		static Version ToVersion (CXVersion version)
		{
			return version.Major < 0 ? null : new Version (version.Major, Math.Max (version.Minor, 0), Math.Max (version.Subminor, 0));
		}

		static bool IsVersion (Version version, string text)
		{
			if (version == null || string.IsNullOrEmpty (text))
				return false;
			var parts = text.Split ('.').Select (p => int.TryParse (p, out var n) ? n : -1).Concat (new [] { 0, 0 }).ToArray ();
			return parts [0] == version.Major && parts [1] == version.Minor && parts [2] == version.Build;
		}

		/// <summary>
		/// Whether an availability attribute of any platform says the declaration was introduced
		/// in this version ("10.0", "8").
		/// </summary>
		public bool IntroducedIn (string version) => Availability.Any (a => IsVersion (a.Introduced, version));

		public bool DeprecatedIn (string version) => Availability.Any (a => IsVersion (a.Deprecated, version));

		/// <summary>
		/// Whether the declaration's module is this module or one of its submodules.
		/// </summary>
		public bool InModule (string module)
		{
			var name = ModuleName;
			return name != null && (name == module || name.StartsWith (module + ".", StringComparison.Ordinal));
		}

		internal bool IsSameDecl (Decl other)
		{
			return other != null && Utils.NodeFactory.GetHandle (Cursor.CanonicalCursor) == Utils.NodeFactory.GetHandle (other.Cursor.CanonicalCursor);
		}

		/// <summary>
		/// The pattern of a template declaration (the CXXRecordDecl of a class template).
		/// </summary>
		internal Decl TemplatedDecl => Cursor.Kind == CXCursor_ClassTemplate ? AstContext.NodeFactory.GetDecl (Cursor.TemplatedDecl) : null;

		/// <summary>
		/// The Accept of a declaration context: visit (Enter), accept each declaration, visit (Leave).
		/// </summary>
		protected void AcceptDecls (AstVisitor visitor, Action<VisitKind> visit)
		{
			visit (VisitKind.Enter);
			foreach (var decl in AstContext.GetDecls (this))
				decl.Accept (visitor);
			visit (VisitKind.Leave);
		}

		protected IReadOnlyList<T> GetList<T> (int count, Func<uint, CXCursor> getter) where T : Decl
		{
			var list = new List<T> ();
			for (var i = 0; i < count; i++) {
				if (AstContext.NodeFactory.GetDecl (getter ((uint) i)) is T decl)
					list.Add (decl);
			}
			return list;
		}

		protected QualType GetQualType (CXType type) => new QualType (AstContext, type);

		public override void Accept (AstVisitor visitor) => visitor.VisitDecl (this);

		public override string ToString () => Kind + " " + (this as NamedDecl)?.Name;
	}

	public class NamedDecl : Decl {
		internal NamedDecl (AstContext context, CXCursor cursor) : base (context, cursor)
		{
			var name = AstContext.ToString (cursor.Spelling);
			if (!string.IsNullOrEmpty (name) && !cursor.IsAnonymous && cursor.TypedefNameForAnonDecl.IsNull)
				Name = name;
		}

		/// <summary>
		/// The declared name; null for anonymous declarations. Objective-C methods are named by
		/// their selector.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The name with its enclosing contexts, e.g. "clang::Decl::Kind" or "NSObject::init".
		/// </summary>
		public string QualifiedName => Name == null ? null : AstContext.ToString (Cursor.QualifiedName);

		public string NameForMatching (bool qualified) => qualified ? QualifiedName : Name;

		public override void Accept (AstVisitor visitor) => visitor.VisitNamedDecl (this);
	}

	public class NamespaceDecl : NamedDecl, IDeclContext {
		internal NamespaceDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitNamespaceDecl (this, kind));
	}

	public class LinkageSpecDecl : Decl, IDeclContext {
		internal LinkageSpecDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitLinkageSpecDecl (this, kind));
	}

	public class TranslationUnitDecl : Decl, IDeclContext {
		internal TranslationUnitDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		/// <summary>
		/// When set, every Decls enumeration of this translation unit (and every Accept traversal)
		/// leaves out the declarations it rejects.
		/// </summary>
		public Func<Decl, bool> DeclFilter { get; set; }

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitTranslationUnitDecl (this, kind));
	}

	public class TypeDecl : NamedDecl {
		internal TypeDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public QualType TypeForDecl => GetQualType (Cursor.Type);

		public override void Accept (AstVisitor visitor) => visitor.VisitTypeDecl (this);
	}

	public class TagDecl : TypeDecl, IDeclContext {
		internal TagDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public TagDeclKind TagKind {
			get {
				switch (Cursor.Kind) {
				case CXCursor_StructDecl: return TagDeclKind.Struct;
				case CXCursor_UnionDecl: return TagDeclKind.Union;
				case CXCursor_EnumDecl: return TagDeclKind.Enum;
				default: return TagDeclKind.Class;
				}
			}
		}

		public bool IsCompleteDefinition => Cursor.IsCompleteDefinition;

		public TagDecl Definition => AstContext.NodeFactory.GetDecl (Cursor.Definition) as TagDecl;

		/// <summary>
		/// The typedef that names an anonymous tag (typedef struct { ... } Name;).
		/// </summary>
		public TypedefNameDecl TypedefNameForAnonDecl => AstContext.NodeFactory.GetDecl (Cursor.TypedefNameForAnonDecl) as TypedefNameDecl;

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitTagDecl (this, kind));
	}

	public class EnumDecl : TagDecl {
		internal EnumDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public QualType IntegerQualType => GetQualType (Cursor.EnumDecl_IntegerType);

		public bool IsScoped => Cursor.EnumDecl_IsScoped;

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitEnumDecl (this, kind));
	}

	public class RecordDecl : TagDecl {
		internal RecordDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		/// <summary>
		/// All fields, in order (not filtered).
		/// </summary>
		public IReadOnlyList<FieldDecl> Fields => GetList<FieldDecl> (Math.Max (0, Cursor.NumFields), Cursor.GetField);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitRecordDecl (this, kind));
	}

	public class CXXBaseSpecifier {
		internal CXXBaseSpecifier (QualType qualType, bool isVirtual)
		{
			QualType = qualType;
			IsVirtual = isVirtual;
		}

		/// <summary>
		/// The base type, without the ElaboratedType sugar Clang 16+ wraps it in.
		/// </summary>
		public QualType QualType { get; }

		public bool IsVirtual { get; }
	}

	public class CXXRecordDecl : RecordDecl {
		internal CXXRecordDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public int NumBases => Math.Max (0, Cursor.NumBases);

		public IEnumerable<CXXBaseSpecifier> BaseSpecifiers {
			get {
				for (var i = 0; i < NumBases; i++) {
					var specifier = Cursor.GetBase ((uint) i);
					var type = GetQualType (specifier.Type);
					if (type.Type is ElaboratedType elaborated)
						type = elaborated.NamedQualType;
					yield return new CXXBaseSpecifier (type, specifier.IsVirtualBase);
				}
			}
		}

		public IEnumerable<CXXMethodDecl> Methods => GetList<CXXMethodDecl> (Math.Max (0, Cursor.NumMethods), Cursor.GetMethod);

		/// <summary>
		/// Whether baseDecl is a direct or indirect base of this class.
		/// </summary>
		public bool IsDerivedFrom (CXXRecordDecl baseDecl)
		{
			foreach (var specifier in BaseSpecifiers) {
				var record = (specifier.QualType.CanonicalQualType.Type as RecordType)?.Decl as CXXRecordDecl;
				if (record != null && (record.IsSameDecl (baseDecl) || record.IsDerivedFrom (baseDecl)))
					return true;
			}
			return false;
		}

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitCXXRecordDecl (this, kind));
	}

	public class TypedefNameDecl : TypeDecl {
		internal TypedefNameDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public QualType UnderlyingQualType => GetQualType (Cursor.TypedefDeclUnderlyingType);

		public override void Accept (AstVisitor visitor) => visitor.VisitTypedefNameDecl (this);
	}

	public class TypedefDecl : TypedefNameDecl {
		internal TypedefDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitTypedefDecl (this);
	}

	public class ValueDecl : NamedDecl {
		internal ValueDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public QualType QualType => GetQualType (Cursor.Type);

		public override void Accept (AstVisitor visitor) => visitor.VisitValueDecl (this);
	}

	public class EnumConstantDecl : ValueDecl {
		internal EnumConstantDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public long Value => Cursor.EnumConstantDeclValue;

		public ulong UnsignedValue => Cursor.EnumConstantDeclUnsignedValue;

		public bool IsUnsigned => Cursor.IsUnsigned;

		/// <summary>
		/// The initializer as written (the tokens after '='), or null.
		/// </summary>
		public string InitializerSpelling {
			get {
				var tu = AstContext.TranslationUnit;
				var tokens = tu.Tokenize (Cursor.Extent);
				var text = new List<string> ();
				foreach (var token in tokens)
					text.Add (AstContext.ToString (token.GetSpelling (tu)));
				tu.DisposeTokens (tokens);
				var index = text.IndexOf ("=");
				return index < 0 ? null : string.Join (" ", text.Skip (index + 1));
			}
		}

		public override void Accept (AstVisitor visitor) => visitor.VisitEnumConstantDecl (this);
	}

	public class DeclaratorDecl : ValueDecl {
		internal DeclaratorDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitDeclaratorDecl (this);
	}

	public class FieldDecl : DeclaratorDecl {
		internal FieldDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public bool IsBitField => Cursor.IsBitField;

		public int BitWidth => Cursor.FieldDeclBitWidth;

		public override void Accept (AstVisitor visitor) => visitor.VisitFieldDecl (this);
	}

	public class VarDecl : DeclaratorDecl {
		internal VarDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public bool IsExtern => Cursor.StorageClass == CX_StorageClass.CX_SC_Extern;

		public bool IsStatic => Cursor.StorageClass == CX_StorageClass.CX_SC_Static;

		public override void Accept (AstVisitor visitor) => visitor.VisitVarDecl (this);
	}

	public class ParmVarDecl : VarDecl {
		internal ParmVarDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public override void Accept (AstVisitor visitor) => visitor.VisitParmVarDecl (this);
	}

	public class FunctionDecl : DeclaratorDecl, IDeclContext {
		internal FunctionDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public QualType ReturnQualType => GetQualType (Cursor.ResultType);

		public IReadOnlyList<ParmVarDecl> Parameters => GetList<ParmVarDecl> (Math.Max (0, Cursor.NumArguments), Cursor.GetArgument);

		public bool IsVariadic => Cursor.IsVariadic;

		/// <summary>
		/// Whether the function has C linkage (any external function of a C or Objective-C header).
		/// </summary>
		public bool IsExternC => Cursor.IsExternC;

		public bool IsStatic => Cursor.StorageClass == CX_StorageClass.CX_SC_Static;

		public bool IsInline => Cursor.IsFunctionInlined;

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitFunctionDecl (this, kind));
	}

	public class CXXMethodDecl : FunctionDecl {
		internal CXXMethodDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public bool IsVirtual => Cursor.CXXMethod_IsVirtual;

		public bool IsInstance => !Cursor.CXXMethod_IsStatic;

		/// <summary>
		/// Implicitly declared special members are defaulted and located at their class name.
		/// </summary>
		public override bool IsImplicit => Cursor.CXXMethod_IsDefaulted && Cursor.Extent.Start.Equals (Cursor.Location);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitCXXMethodDecl (this, kind));
	}

	public abstract class ObjCContainerDecl : NamedDecl, IDeclContext {
		internal ObjCContainerDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public IEnumerable<ObjCMethodDecl> Methods => Decls.OfType<ObjCMethodDecl> ();

		public IEnumerable<ObjCPropertyDecl> Properties => Decls.OfType<ObjCPropertyDecl> ();

		/// <summary>
		/// False for forward declarations (@class Foo; @protocol P;).
		/// </summary>
		public virtual bool IsDefinition () => Cursor.IsThisDeclarationADefinition;

		protected IReadOnlyList<ObjCProtocolDecl> GetProtocols () => GetList<ObjCProtocolDecl> (Math.Max (0, Cursor.NumProtocols), Cursor.GetProtocol);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitObjCContainerDecl (this, kind));
	}

	public class ObjCInterfaceDecl : ObjCContainerDecl {
		internal ObjCInterfaceDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public ObjCInterfaceDecl SuperClass => AstContext.NodeFactory.GetDecl (Cursor.GetSubDecl (2)) as ObjCInterfaceDecl;

		/// <summary>
		/// The protocols the class adopts.
		/// </summary>
		public IReadOnlyList<ObjCProtocolDecl> Protocols => GetProtocols ();

		public ObjCInterfaceDecl Definition => AstContext.NodeFactory.GetDecl (Cursor.Definition) as ObjCInterfaceDecl;

		public IEnumerable<ObjCCategoryDecl> Categories {
			get {
				var category = AstContext.NodeFactory.GetDecl (Cursor.GetSubDecl (0)) as ObjCCategoryDecl;
				for (; category != null; category = AstContext.NodeFactory.GetDecl (category.Cursor.GetSubDecl (3)) as ObjCCategoryDecl)
					yield return category;
			}
		}

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitObjCInterfaceDecl (this, kind));
	}

	public class ObjCProtocolDecl : ObjCContainerDecl {
		internal ObjCProtocolDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		/// <summary>
		/// The protocols this protocol inherits.
		/// </summary>
		public IReadOnlyList<ObjCProtocolDecl> Protocols => GetProtocols ();

		public ObjCProtocolDecl Definition => AstContext.NodeFactory.GetDecl (Cursor.Definition) as ObjCProtocolDecl;

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitObjCProtocolDecl (this, kind));
	}

	public class ObjCCategoryDecl : ObjCContainerDecl {
		internal ObjCCategoryDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public ObjCInterfaceDecl ClassInterface => AstContext.NodeFactory.GetDecl (Cursor.GetSubDecl (0)) as ObjCInterfaceDecl;

		public IReadOnlyList<ObjCProtocolDecl> Protocols => GetProtocols ();

		public bool IsClassExtension => Cursor.IsClassExtension;

		public override bool IsDefinition () => true;

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitObjCCategoryDecl (this, kind));
	}

	public class ObjCMethodDecl : NamedDecl, IDeclContext {
		internal ObjCMethodDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public string Selector => Name;

		public bool IsClassMethod => Cursor.Kind == CXCursor_ObjCClassMethodDecl;

		public bool IsInstanceMethod => !IsClassMethod;

		public QualType ReturnQualType => GetQualType (Cursor.ResultType);

		public IReadOnlyList<ParmVarDecl> Parameters => GetList<ParmVarDecl> (Math.Max (0, Cursor.NumArguments), Cursor.GetArgument);

		/// <summary>
		/// Whether the method is declared in a protocol's @optional section.
		/// </summary>
		public bool IsOptional => Cursor.IsObjCOptional;

		public bool IsVariadic => Cursor.IsVariadic;

		public bool IsPropertyAccessor => Cursor.IsPropertyAccessor;

		/// <summary>
		/// The accessors Clang declares for a property are located at the property's name.
		/// </summary>
		public override bool IsImplicit => IsPropertyAccessor && Cursor.Extent.Start.Equals (Cursor.Location);

		public IEnumerable<Decl> Decls => AstContext.GetDecls (this);

		public override void Accept (AstVisitor visitor) => AcceptDecls (visitor, kind => visitor.VisitObjCMethodDecl (this, kind));
	}

	/// <summary>
	/// Clang's ObjCPropertyAttribute::Kind.
	/// </summary>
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
		UnsafeUnretained = 0x800,
		Nullability = 0x1000,
		NullResettable = 0x2000,
		Class = 0x4000,
		Direct = 0x8000
	}

	public class ObjCPropertyDecl : NamedDecl {
		internal ObjCPropertyDecl (AstContext context, CXCursor cursor) : base (context, cursor) { }

		public QualType QualType => GetQualType (Cursor.Type);

		/// <summary>
		/// The attributes in effect (as written plus those Clang infers, e.g. Atomic, Strong).
		/// </summary>
		public ObjCPropertyAttributeKind Attributes => (ObjCPropertyAttributeKind) Cursor.GetPropertyAttributes ();

		/// <summary>
		/// The attributes as written in the declaration (nullability is in Attributes and the type).
		/// </summary>
		public ObjCPropertyAttributeKind WrittenAttributes {
			get {
				var written = (int) Cursor.GetObjCPropertyAttributes (0);
				var kind = (ObjCPropertyAttributeKind) (written & 0xfff);
				if ((written & (int) CXObjCPropertyAttrKind.CXObjCPropertyAttr_class) != 0)
					kind |= ObjCPropertyAttributeKind.Class;
				return kind | (Attributes & (ObjCPropertyAttributeKind.Nullability | ObjCPropertyAttributeKind.NullResettable | ObjCPropertyAttributeKind.Direct));
			}
		}

		public bool IsReadOnly => (Attributes & ObjCPropertyAttributeKind.ReadOnly) != 0;

		public bool IsClassProperty => (Attributes & ObjCPropertyAttributeKind.Class) != 0;

		public bool IsOptional => Cursor.IsObjCOptional;

		public string GetterName => AstContext.ToString (Cursor.ObjCPropertyGetterName);

		/// <summary>
		/// The setter selector; null for a readonly property.
		/// </summary>
		public string SetterName => IsReadOnly ? null : AstContext.ToString (Cursor.ObjCPropertySetterName);

		public override void Accept (AstVisitor visitor) => visitor.VisitObjCPropertyDecl (this);
	}
}
