/*
 * Prints Clang declarations back as C and Objective-C source. NativeCodeGenerator is an AstVisitor
 * that prints each top-level declaration, or each outermost container, whole on its visit, while a
 * depth counter suppresses the visits of the container's children. Declarator builds C declarator
 * strings recursively from the name outward. WriteTyped splits that string at a marker character
 * so the type parts and the name can be written separately. Output goes through CodeWriter, which
 * tabs each line by Indent and lets ConsoleCrayonCodeWriter colour keywords, types and literals.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Clang.Ast;
using Sharpie.Writing;

namespace Sharpie.Writing {
	public enum CodeTokenKind {
		Keyword,
		Type,
		Literal
	}

	// Indents each line by Indent tabs; a derived writer may colour the tokens.
	public class CodeWriter : TextWriter {
		readonly TextWriter writer;
		/// <summary>
		/// True until the first character of a line is written; a '\n' sets it again.
		/// </summary>
		bool atLineStart = true;

		public CodeWriter (TextWriter writer)
		{
			this.writer = writer;
		}

		public override Encoding Encoding => writer.Encoding;

		public int Indent { get; set; }

		protected void WriteIndent ()
		{
			// Tabs are written lazily, at a line's first non-newline character, so an Indent
			// change made between lines applies to the next line, and empty lines get no tabs.
			if (atLineStart) {
				atLineStart = false;
				writer.Write (new string ('\t', Indent));
			}
		}

		public override void Write (char value)
		{
			// A '\n' doesn't trigger indentation, so a blank line stays empty.
			if (value != '\n')
				WriteIndent ();
			writer.Write (value);
			atLineStart = value == '\n';
		}

		/// <summary>
		/// The default token write is plain text, indented through Write.
		/// </summary>
		public virtual void WriteToken (CodeTokenKind kind, string text) => Write (text);
	}
}

namespace Sharpie {
	public class ConsoleCrayonCodeWriter : CodeWriter {
		public ConsoleCrayonCodeWriter () : base (Console.Out)
		{
		}

		public override void WriteToken (CodeTokenKind kind, string text)
		{
			// CrayonConsole writes to the console itself rather than through the wrapped writer,
			// so the indent has to be written here first. Keywords are dark magenta, types dark
			// cyan and literals dark yellow.
			WriteIndent ();
			var color = kind == CodeTokenKind.Keyword ? "darkmagenta" : kind == CodeTokenKind.Type ? "darkcyan" : "darkyellow";
			CrayonConsole.Write ("<" + color + ">{0}</" + color + ">", text);
		}
	}

	public class NativeCodeGenerator : AstVisitor {
		/// <summary>
		/// Used as a placeholder name in Declarator output so that WriteTyped can split the string
		/// where the real name goes.
		/// </summary>
		const char NameMark = '\u0001';

		readonly CodeWriter writer;
		/// <summary>
		/// The number of containers currently entered but not yet left; children are printed only
		/// by their outermost container.
		/// </summary>
		int depth;

		public NativeCodeGenerator (TextWriter writer)
		{
			// A given CodeWriter is reused so that any colouring it does is kept; any other writer
			// is wrapped.
			this.writer = writer as CodeWriter ?? new CodeWriter (writer);
		}

		// The C prototype of a function without the ';', e.g. "int foo (int x, const char *y)".
		public static string FunctionDeclSignatureToString (FunctionDecl decl, bool withParameterNames)
		{
			// The whole "name (params)" is passed to Declarator as the name, so the return type
			// wraps around it, as a returned function pointer needs. A prototyped function without
			// parameters gets "(void)", while an unprototyped one gets "()". The space before '('
			// is what WriteFunction searches for.
			var parameters = decl.Parameters.Select (p => Declarator (p.QualType, withParameterNames ? p.Name : null)).ToList ();
			if (decl.IsVariadic)
				parameters.Add ("...");
			else if (parameters.Count == 0 && decl.QualType.CanonicalQualType.Type is FunctionProtoType)
				parameters.Add ("void");
			return Declarator (decl.ReturnQualType, decl.Name + " (" + string.Join (", ", parameters) + ")");
		}

		public override void VisitTagDecl (TagDecl decl, VisitKind visitKind) => VisitContainer (decl, visitKind);

		public override void VisitFunctionDecl (FunctionDecl decl, VisitKind visitKind) => VisitContainer (decl, visitKind);

		public override void VisitObjCContainerDecl (ObjCContainerDecl decl, VisitKind visitKind) => VisitContainer (decl, visitKind);

		public override void VisitObjCMethodDecl (ObjCMethodDecl decl, VisitKind visitKind) => VisitContainer (decl, visitKind);

		public override void VisitDecl (Decl decl)
		{
			// Declarations outside any container print here, while members print through their
			// container.
			if (depth == 0)
				Print (decl);
		}

		public override void VisitType (Clang.Ast.Type type)
		{
			writer.WriteToken (CodeTokenKind.Type, type.ToString ());
			writer.WriteLine ();
		}

		// A container prints its whole declaration on Enter; the visits of its children are ignored.
		void VisitContainer (Decl decl, VisitKind visitKind)
		{
			// Enter and Leave must pair up; otherwise depth drifts and later top-level
			// declarations are skipped or printed twice.
			if (visitKind == VisitKind.Leave) {
				depth--;
				return;
			}
			// Only the outermost container prints; nested Enters just raise depth.
			if (depth++ == 0)
				Print (decl);
		}

		void Print (Decl decl)
		{
			switch (decl) {
			case TagDecl tag:
				// Anonymous records are printed where they are used (typedef, field, variable).
				if (tag.Name == null && (tag is RecordDecl || tag.TypedefNameForAnonDecl != null))
					return;
				WriteTag (tag);
				writer.WriteLine (";");
				// The blank line follows full definitions only, so runs of forward declarations
				// stay compact.
				if (tag.IsCompleteDefinition)
					writer.WriteLine ();
				break;
			case TypedefNameDecl typedef:
				writer.WriteToken (CodeTokenKind.Keyword, "typedef");
				writer.Write (" ");
				// isTypedef makes a fixed enum print its body inline in the typedef.
				WriteTyped (typedef.UnderlyingQualType, typedef.Name, true);
				writer.WriteLine (";");
				break;
			case FunctionDecl function:
				WriteFunction (function);
				break;
			case VarDecl variable:
				// When a variable is both extern and static, extern wins.
				if (variable.IsExtern || variable.IsStatic)
					writer.WriteToken (CodeTokenKind.Keyword, variable.IsExtern ? "extern " : "static ");
				WriteTyped (variable.QualType, variable.Name);
				writer.WriteLine (";");
				break;
			case FieldDecl field:
				WriteField (field);
				break;
			case EnumConstantDecl constant:
				WriteEnumConstant (constant);
				break;
			case ObjCContainerDecl container:
				WriteObjCContainer (container);
				break;
			case ObjCMethodDecl method:
				WriteMethod (method);
				break;
			case ObjCPropertyDecl property:
				WriteProperty (property);
				break;
			}
		}

		static string Declarator (QualType qualType, string name)
		{
			// The name argument is the declarator built so far, and each case wraps it in one more
			// layer. For example, a pointer to int[4] named p gives "*p", then "(*p)", then
			// "(*p)[4]", then "int (*p)[4]".
			name = name ?? string.Empty;
			var qualifiers = (qualType.IsConst ? " const" : "") + (qualType.IsVolatile ? " volatile" : "") + (qualType.IsRestrict ? " restrict" : "");
			switch (qualType.Type) {
			// For example, a _Nonnull NSString pointer s gives the inner "* _Nonnull s", then
			// "NSString * _Nonnull s". Qualifiers on the outer type follow the nullability.
			case AttributedType attributed when attributed.Nullability != NullabilityKind.None && IsPointer (attributed.ModifiedQualType):
				return PointerDeclarator (attributed.ModifiedQualType, NullabilitySpelling (attributed.Nullability) + qualifiers, name);
			case Clang.Ast.Type type when IsPointer (qualType):
				return PointerDeclarator (qualType, qualifiers, name);
			case ParenType paren:
				return Declarator (paren.InnerQualType, name);
			case ConstantArrayType array:
				// For a multi-dimensional array, the sizes accumulate in order: int[2][3] named a
				// becomes "a[2]", then "a[2][3]", then "int a[2][3]".
				return Declarator (array.ElementQualType, name + "[" + array.Size + "]");
			case IncompleteArrayType array:
				return Declarator (array.ElementQualType, name + "[]");
			case FunctionProtoType proto:
				var parameters = proto.ParameterQualTypes.Select (p => Declarator (p, null)).ToList ();
				if (proto.IsVariadic)
					parameters.Add ("...");
				// An empty parameter list is spelled "(void)" here, because a FunctionProtoType is
				// always prototyped.
				return Declarator (proto.ReturnQualType, name + "(" + (parameters.Count == 0 ? "void" : string.Join (", ", parameters)) + ")");
			case FunctionType function:
				return Declarator (function.ReturnQualType, name + "()");
			default:
				var spelling = qualType.ToString ();
				// The whole type is spelled by ToString; with no name, no trailing space is added.
				return name.Length == 0 ? spelling : spelling + " " + name;
			}
		}

		// Pointers whose pointee is spelled separately (id and id<P> are spelled whole).
		static bool IsPointer (QualType qualType) => qualType.Type is PointerType or BlockPointerType or ObjCObjectPointerType { InterfaceDecl: not null };

		static string PointerDeclarator (QualType pointer, string qualifiers, string name)
		{
			var type = pointer.Type;
			// The cast is reached only for ObjCObjectPointerType, because IsPointer admits just
			// the three pointer classes.
			var pointee = type is PointerType p ? p.PointeeQualType : type is BlockPointerType b ? b.PointeeQualType : ((ObjCObjectPointerType) type).PointeeQualType;
			// Block pointers use '^'; for example void (^h)(int) is built as "^h", then "(^h)",
			// then "void (^h)(int)".
			var inner = (type is BlockPointerType ? "^" : "*") + qualifiers + (qualifiers.Length > 0 && name.Length > 0 ? " " : "") + name;
			// The parentheses make the pointer bind before the () or [] added by the pointee.
			if (pointee.Type is ParenType or FunctionType or ArrayType)
				inner = "(" + inner + ")";
			return Declarator (pointee, inner);
		}

		static string NullabilitySpelling (NullabilityKind nullability) => nullability switch {
			NullabilityKind.NonNull => " _Nonnull",
			NullabilityKind.Nullable => " _Nullable",
			NullabilityKind.NullableResult => " _Nullable_result",
			_ => " _Null_unspecified"
		};

		/// <summary>
		/// Any integer type other than int and unsigned int makes an enum fixed, which is printed
		/// as "enum E : type".
		/// </summary>
		static bool IsFixed (EnumDecl decl) => decl.IntegerQualType.Type is not BuiltinType { Kind: BuiltinTypeKind.Int or BuiltinTypeKind.UInt };

		void WriteTyped (QualType qualType, string name, bool isTypedef = false)
		{
			// An elaborated type is unwrapped so that the tag behind a spelling such as "struct S"
			// can be found.
			var type = qualType.Type is ElaboratedType elaborated ? elaborated.NamedQualType.Type : qualType.Type;
			var tag = (type as TagType)?.Decl;
			// A tag's body is written inline when the tag is anonymous, since it has no name to
			// refer to, or for a typedef of a fixed enum. WriteTag doesn't print const, so const
			// is written here first.
			if (tag != null && (tag.Name == null || isTypedef && tag is EnumDecl enumDecl && IsFixed (enumDecl))) {
				if (qualType.IsConst)
					writer.WriteToken (CodeTokenKind.Keyword, "const ");
				WriteTag (tag, tag.Name == null);
				if (!string.IsNullOrEmpty (name))
					writer.Write (" " + name);
				return;
			}
			var parts = Declarator (qualType, string.IsNullOrEmpty (name) ? null : NameMark.ToString ()).Split (NameMark);
			writer.WriteToken (CodeTokenKind.Type, parts [0]);
			if (parts.Length > 1) {
				writer.Write (name);
				if (parts [1].Length > 0)
					writer.WriteToken (CodeTokenKind.Type, parts [1]);
			}
		}

		void WriteTag (TagDecl tag, bool withBody = true)
		{
			// The keyword is the TagKind member name, lowercased.
			writer.WriteToken (CodeTokenKind.Keyword, tag.TagKind.ToString ().ToLowerInvariant ());
			if (tag.Name != null)
				writer.Write (" " + tag.Name);
			if (tag is EnumDecl enumDecl && IsFixed (enumDecl)) {
				writer.Write (" : ");
				writer.WriteToken (CodeTokenKind.Type, enumDecl.IntegerQualType.ToString ());
			}
			// Forward declarations, and bodies that the caller doesn't want, end after the name
			// and any fixed enum type.
			if (!withBody || !tag.IsCompleteDefinition)
				return;
			writer.WriteLine (" {");
			writer.Indent++;
			// Anonymous nested tags are skipped here; they appear through WriteTyped at the field
			// that uses them.
			foreach (var decl in tag.Decls) {
				if (decl is FieldDecl field) {
					WriteField (field);
				} else if (decl is EnumConstantDecl constant) {
					WriteEnumConstant (constant);
				} else if (decl is TagDecl nested && nested.Name != null) {
					WriteTag (nested);
					writer.WriteLine (";");
				} else if (decl is FunctionDecl function) {
					WriteFunction (function);
				}
			}
			writer.Indent--;
			writer.Write ("}");
		}

		void WriteField (FieldDecl field)
		{
			WriteTyped (field.QualType, field.Name);
			if (field.IsBitField) {
				writer.Write (" : ");
				writer.WriteToken (CodeTokenKind.Literal, field.BitWidth.ToString ());
			}
			writer.WriteLine (";");
		}

		void WriteEnumConstant (EnumConstantDecl constant)
		{
			writer.Write (constant.Name + " = ");
			// An unsigned enum prints its unsigned value, so 0xFFFFFFFF shows as 4294967295 rather
			// than -1.
			writer.WriteToken (CodeTokenKind.Literal, constant.IsUnsigned ? constant.UnsignedValue.ToString () : constant.Value.ToString ());
			writer.WriteLine (",");
		}

		void WriteFunction (FunctionDecl function)
		{
			var signature = FunctionDeclSignatureToString (function, true);
			// For example, "const char *foo (int x)" is split into the coloured type "const char
			// *" and the plain "foo (int x)".
			var start = signature.IndexOf (function.Name + " (", StringComparison.Ordinal);
			writer.WriteToken (CodeTokenKind.Type, signature.Substring (0, start));
			writer.Write (signature.Substring (start));
			writer.WriteLine (";");
		}

		void WriteObjCContainer (ObjCContainerDecl container)
		{
			var isProtocol = container is ObjCProtocolDecl;
			if (!container.IsDefinition ()) {
				writer.WriteToken (CodeTokenKind.Keyword, isProtocol ? "@protocol" : "@class");
				writer.WriteLine (" " + container.Name + ";");
				return;
			}
			writer.WriteToken (CodeTokenKind.Keyword, isProtocol ? "@protocol" : "@interface");
			// A category is headed "@interface Class (Category)", while other containers use their
			// own name.
			if (container is ObjCCategoryDecl category) {
				writer.Write (" ");
				writer.WriteToken (CodeTokenKind.Type, category.ClassInterface?.Name);
				writer.Write (" (" + category.Name + ")");
			} else {
				writer.Write (" " + container.Name);
			}
			var superClass = (container as ObjCInterfaceDecl)?.SuperClass;
			if (superClass != null) {
				writer.Write (" : ");
				writer.WriteToken (CodeTokenKind.Type, superClass.Name);
			}
			if (container.Protocols.Count > 0)
				writer.Write (" <" + string.Join (", ", container.Protocols.Select (p => p.Name)) + ">");
			writer.WriteLine ();

			// Instance variables are printed in braces before any method or property.
			var ivars = container.Decls.OfType<FieldDecl> ().ToList ();
			if (ivars.Count > 0) {
				writer.WriteLine ("{");
				writer.Indent++;
				ivars.ForEach (WriteField);
				writer.Indent--;
				writer.WriteLine ("}");
			}

			// Members start as required, so a marker is written only when optionality changes. A
			// protocol whose first member is optional prints "@optional" once, then "@required"
			// before the next required member.
			var optional = false;
			foreach (var decl in container.Decls) {
				var isOptional = (decl as ObjCMethodDecl)?.IsOptional ?? (decl as ObjCPropertyDecl)?.IsOptional;
				// Only methods and properties print here; instance variables were written above.
				if (isOptional == null)
					continue;
				if (isProtocol && isOptional != optional) {
					optional = isOptional.Value;
					writer.WriteToken (CodeTokenKind.Keyword, optional ? "@optional" : "@required");
					writer.WriteLine ();
				}
				Print (decl);
			}
			writer.WriteToken (CodeTokenKind.Keyword, "@end");
			writer.WriteLine ();
			writer.WriteLine ();
		}

		void WriteMethod (ObjCMethodDecl method)
		{
			writer.Write (method.IsClassMethod ? "+ (" : "- (");
			WriteTyped (method.ReturnQualType, null);
			writer.Write (")");
			// For example, "initWithFrame:style:" splits into "initWithFrame", "style" and "",
			// which gives "initWithFrame:(CGRect)frame style:(NSInteger)style". A method with no
			// parameters prints the whole selector.
			var pieces = method.Selector.Split (':');
			var parameters = method.Parameters;
			if (parameters.Count == 0)
				writer.Write (method.Selector);
			for (var i = 0; i < parameters.Count; i++) {
				writer.Write ((i > 0 ? " " : "") + (i < pieces.Length ? pieces [i] : "") + ":(");
				WriteTyped (parameters [i].QualType, null);
				writer.Write (")" + parameters [i].Name);
			}
			if (method.IsVariadic)
				writer.Write (", ...");
			writer.WriteLine (";");
		}

		void WriteProperty (ObjCPropertyDecl property)
		{
			var qualType = property.QualType;
			var written = property.WrittenAttributes;
			// Attributes follow the enum's declaration order; Getter and Setter carry their
			// selector names.
			var attributes = Enum.GetValues<ObjCPropertyAttributeKind> ().Where (a => (written & a) != 0 && a != ObjCPropertyAttributeKind.Nullability).Select (a => a switch {
				ObjCPropertyAttributeKind.Getter => "getter=" + property.GetterName,
				ObjCPropertyAttributeKind.Setter => "setter=" + property.SetterName,
				ObjCPropertyAttributeKind.NullResettable => "null_resettable",
				ObjCPropertyAttributeKind.UnsafeUnretained => "unsafe_unretained",
				_ => a.ToString ().ToLowerInvariant ()
			}).ToList ();
			if ((written & ObjCPropertyAttributeKind.Nullability) != 0 && qualType.Type is AttributedType attributed) {
				// Nullability isn't repeated when null_resettable is already listed. The type is
				// unwrapped so that WriteTyped doesn't spell the nullability a second time.
				if ((written & ObjCPropertyAttributeKind.NullResettable) == 0)
					attributes.Add (attributed.Nullability == NullabilityKind.NonNull ? "nonnull" : attributed.Nullability == NullabilityKind.Nullable ? "nullable" : "null_unspecified");
				qualType = attributed.ModifiedQualType;
			}
			writer.WriteToken (CodeTokenKind.Keyword, "@property");
			if (attributes.Count > 0)
				writer.Write (" (" + string.Join (", ", attributes) + ")");
			writer.Write (" ");
			WriteTyped (qualType, property.Name);
			writer.WriteLine (";");
		}
	}
}
