/*
 * Turns a Clang AST of Objective-C and C headers into NRefactory C# declarations for a binding.
 * The internal Bind walks the translation unit recursively and hands each declaration kind to a
 * Bind* method. Objective-C containers go to result.Api, and enums, structs and delegates go to
 * result.Types, while C functions and extern variables are gathered into CFunctions and Constants
 * types created on first use. Methods, functions and delegates share Signature and BindParameter,
 * and every type reference goes through TypeMapper.Map with the class name, so instancetype
 * resolves to that class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Clang.Ast;
using ClangSharp.Interop;

using ICSharpCode.NRefactory.CSharp;

using Sharpie.Bind.Attributes;

using static Clang.Ast.ObjCPropertyAttributeKind;
using static Sharpie.Bind.Attributes.BindingAttributes;
using static Sharpie.Bind.TypeMapper;

namespace Sharpie.Bind
{
	// Each node gets a comment line showing the native declaration.
	public static class BindingGenerator
	{
		// The value is typed after the enum's C# type.
		public static EnumMemberDeclaration Bind (EnumConstantDecl decl)
		{
			var integer = (decl.DeclContext as EnumDecl)?.IntegerQualType ?? default;
			// The mapped keyword decides how the constant is read. Unsigned kinds use
			// UnsignedValue, so 0xFFFFFFFF in an NSUInteger enum stays positive, and "int" narrows
			// Value. Any other keyword, a non-primitive mapping or a missing underlying type keeps
			// Value unchanged. The boxed type then sets the type of the literal.
			object value = (integer.IsNull ? null : (integer.Bind () as PrimitiveType)?.Keyword) switch {
				"uint" => (uint) decl.UnsignedValue,
				"ulong" or "nuint" => decl.UnsignedValue,
				"int" => (int) decl.Value,
				_ => decl.Value
			};
			// The name is the raw constant name; BindEnum strips the enum's common prefix
			// afterwards.
			return new EnumMemberDeclaration { Name = decl.Name, Initializer = new PrimitiveExpression (value) };
		}

		/// <summary>
		/// Translation units and linkage blocks recurse into their children. A declaration that
		/// matches no case, such as a class extension, a static function, a non-extern variable or
		/// a union, adds nothing.
		/// </summary>
		internal static void Bind (Decl decl, BindingResult result)
		{
			switch (decl) {
			case TranslationUnitDecl tu:
				foreach (var child in tu.Decls)
					Bind (child, result);
				break;
			case LinkageSpecDecl linkage:
				foreach (var child in linkage.Decls)
					Bind (child, result);
				break;
			// Interfaces and protocols for which IsDefinition () is false are skipped.
			case ObjCInterfaceDecl iface when iface.IsDefinition ():
				result.Api.Add (BindInterface (iface, null));
				break;
			case ObjCProtocolDecl protocol when protocol.IsDefinition ():
				result.Api.Add (new TypeDeclaration { ClassType = ClassType.Interface, Name = "I" + protocol.Name });
				result.Api.Add (BindInterface (protocol, null));
				break;
			// BindInterface reads ClassInterface.Name, so categories without a class interface
			// must not reach it.
			case ObjCCategoryDecl category when !category.IsClassExtension && category.ClassInterface != null:
				result.Api.Add (BindInterface (category, null));
				break;
			// A null TagName means an anonymous tag with no typedef, which has no name to bind
			// under.
			case EnumDecl enumDecl when enumDecl.IsCompleteDefinition && TagName (enumDecl) != null:
				result.Types.Add (BindEnum (enumDecl));
				break;
			// Kind must be exactly Record, so records of derived kinds, unions and incomplete
			// structs are all skipped.
			case RecordDecl record when record.Kind == DeclKind.Record && record.IsCompleteDefinition && record.TagKind == TagDeclKind.Struct && TagName (record) != null:
				result.Types.Add (BindStruct (record));
				break;
			case TypedefDecl typedef when IsDelegate (typedef):
				result.Types.Add (BindDelegate (typedef));
				break;
			// Static functions have internal linkage and cannot be reached through DllImport.
			// Every function that qualifies lands in the one CFunctions class.
			case FunctionDecl function when !function.IsStatic && !function.IsInline:
				(result.CFunctions ??= new TypeDeclaration { ClassType = ClassType.Class, Name = "CFunctions", Modifiers = Modifiers.Static }).Members.Add (BindFunction (function));
				break;
			// Each extern variable becomes a [Field] property on one partial [Static] Constants
			// interface, which is flagged for verification of where it belongs.
			case VarDecl variable when variable.IsExtern:
				(result.Constants ??= new TypeDeclaration {
					ClassType = ClassType.Interface, Name = "Constants", Modifiers = Modifiers.Partial,
					Attributes = { Create ("Static"), Verify (VerifyHint.ConstantsInterfaceAssociation) }
				}).Members.Add (BindConstant (variable));
				break;
			}
		}

		// With only, just that member.
		internal static TypeDeclaration BindInterface (ObjCContainerDecl decl, Decl only)
		{
			var type = new TypeDeclaration { ClassType = ClassType.Interface, Name = decl.Name };
			IEnumerable<ObjCProtocolDecl> protocols;
			// self stays null for protocols, which tells BindMethod and BindProperty to mark
			// required members [Abstract] and to map instancetype to NSObject.
			string self = null;
			switch (decl) {
			case ObjCInterfaceDecl iface:
				protocols = iface.Protocols;
				self = decl.Name;
				var super = iface.SuperClass;
				// For example "@interface Foo : NSObject <Bar, Baz>".
				Comment (type, "@interface " + self + (super == null ? "" : " : " + super.Name) + ProtocolList (protocols));
				if (super != null)
					type.Attributes.Add (Create ("BaseType", Named (super.Name, super)));
				break;
			case ObjCCategoryDecl category:
				protocols = category.Protocols;
				self = category.ClassInterface.Name;
				// A category "Extras" on NSString becomes NSString_Extras, marked [Category] with
				// NSString as its BaseType.
				type.Name = self + "_" + decl.Name;
				Comment (type, "@interface " + self + " (" + decl.Name + ")" + ProtocolList (protocols));
				type.Attributes.Add (Create ("Category"));
				type.Attributes.Add (Create ("BaseType", Named (self, category.ClassInterface)));
				break;
			default:
				protocols = ((ObjCProtocolDecl) decl).Protocols;
				Comment (type, "@protocol " + decl.Name + ProtocolList (protocols));
				type.Attributes.Add (Create ("Foundation.Protocol"));
				break;
			}
			// The NSObject protocol and null protocol references are left out of the base types.
			foreach (var protocol in protocols.Where (p => p != null && p.Name != "NSObject"))
				type.BaseTypes.Add (Named (protocol.Name, protocol));

			// Property accessors are bound with their property.
			var accessors = decl.Properties.SelectMany (p => new [] { p.GetterName, p.SetterName }).ToHashSet ();
			// When only is given, just that member passes the filter, and a method is bound even
			// when it is an accessor, because it was asked for explicitly.
			foreach (var member in decl.Decls.Where (m => only == null || m == only)) {
				if (member is ObjCPropertyDecl property)
					type.Members.Add (BindProperty (property, self));
				else if (member is ObjCMethodDecl method && (only != null || !accessors.Contains (method.Selector)))
					type.Members.Add (BindMethod (method, self));
			}
			return type;
		}

		static string ProtocolList (IEnumerable<ObjCProtocolDecl> protocols)
		{
			var names = protocols.Where (p => p != null).Select (p => p.Name).ToList ();
			// This yields " <NSCopying, NSCoding>" with a leading space, or "" when there are no
			// protocols.
			return names.Count == 0 ? "" : " <" + string.Join (", ", names) + ">";
		}

		// self is null in a protocol, where required members are [Abstract].
		static EntityDeclaration BindMethod (ObjCMethodDecl decl, string self)
		{
			var selector = decl.Selector;
			// "init" must be followed by the end or a non-lowercase character, so "init" and
			// "initWithFrame:" qualify but "initialize" does not. The method must also return an
			// object pointer, instancetype or id.
			var isConstructor = decl.IsInstanceMethod && selector.StartsWith ("init", StringComparison.Ordinal) && (selector.Length == 4 || !char.IsLower (selector [4])) &&
				Strip (decl.ReturnQualType) is ObjCObjectPointerType or TypedefType { Decl.Name: "instancetype" or "id" };
			// "initWithFrame:style:" splits into "initWithFrame", "style" and "". parts [0] gives
			// the method name, and parts [i] pairs with parameter i in the comment.
			var parts = selector.Split (':');
			var method = new MethodDeclaration {
				Name = isConstructor ? "Constructor" : Pascal (parts [0]),
				ReturnType = isConstructor ? AstType.Create ("ObjCRuntime.NativeHandle") : Map (decl.ReturnQualType, self)
			};
			// This yields "setValue:(id)value forKey:(NSString *)key".
			var native = decl.Parameters.Select ((p, i) => parts [i] + ":(" + p.QualType + ")" + p.Name);
			Comment (method, (decl.IsClassMethod ? "+" : "-") + "(" + decl.ReturnQualType + ")" +
				(decl.Parameters.Count == 0 ? selector : string.Join (" ", native)) + (decl.IsVariadic ? ", ..." : "") + ";");
			// A member is [Abstract] only inside a protocol and only when it is not @optional.
			Export (method, decl.IsClassMethod, self == null && !decl.IsOptional, selector, null);
			// A constructor's NativeHandle return never gets [return: NullAllowed].
			return Signature (method, !isConstructor && IsNullable (decl.ReturnQualType), decl.Parameters, decl.IsVariadic, self);
		}

		static MethodDeclaration BindFunction (FunctionDecl decl)
		{
			var method = new MethodDeclaration {
				Name = decl.Name,
				Modifiers = Modifiers.Static | Modifiers.Extern,
				ReturnType = Map (decl.ReturnQualType, null)
			};
			Comment (method, "extern " + decl.ReturnQualType + " " + decl.Name + " (" +
				string.Join (", ", decl.Parameters.Select (p => (p.QualType + " " + p.Name).Trim ())) + (decl.IsVariadic ? ", ..." : "") + ");");
			// The "__Internal" library name points the P/Invoke at the program's own binary.
			method.Attributes.Add (Create ("System.Runtime.InteropServices.DllImport", "__Internal"));
			method.Attributes.Add (Verify (VerifyHint.PlatformInvoke));
			return Signature (method, IsNullable (decl.ReturnQualType), decl.Parameters, decl.IsVariadic, null);
		}

		// Unnamed parameters are arg0, arg1...
		static MethodDeclaration Signature (MethodDeclaration method, bool nullableReturn, IEnumerable<ParmVarDecl> parameters, bool isVariadic, string self)
		{
			if (nullableReturn)
				method.Attributes.Add (NullAllowed ("return"));
			// i counts only the unnamed parameters, so (int a, int, int) becomes a, arg0, arg1.
			var i = 0;
			foreach (var parameter in parameters)
				method.Parameters.Add (BindParameter (parameter.QualType, string.IsNullOrEmpty (parameter.Name) ? "arg" + i++ : parameter.Name, self));
			// A variadic tail is passed as a single IntPtr named varArgs.
			if (isVariadic)
				method.Parameters.Add (new ParameterDeclaration (AstType.Create ("System.IntPtr"), "varArgs"));
			return method;
		}

		// An object pointer pointer (NSError **) is an out parameter.
		static ParameterDeclaration BindParameter (QualType qt, string name, string self)
		{
			// NSError ** maps its pointee to an out NSError. Nullability is still read from the
			// outer pointer type.
			var parameter = Strip (qt) is PointerType pointer && Strip (pointer.PointeeQualType) is ObjCObjectPointerType ?
				new ParameterDeclaration (Map (pointer.PointeeQualType, self), name, ParameterModifier.Out) :
				new ParameterDeclaration (Map (qt, self), name);
			if (IsNullable (qt))
				parameter.Attributes.Add (NullAllowed ());
			return parameter;
		}

		static EntityDeclaration BindProperty (ObjCPropertyDecl decl, string self)
		{
			var property = new PropertyDeclaration {
				Name = Pascal (decl.Name),
				ReturnType = Map (decl.QualType, self),
				Getter = new Accessor (),
				Setter = decl.IsReadOnly ? null : new Accessor ()
			};
			var written = decl.WrittenAttributes;
			// Attributes are listed in enum value order, not source order, and nullability flags
			// are skipped. Getter and setter show their selectors, and every other flag shows its
			// lowercased enum name.
			var attributes = Enum.GetValues<Clang.Ast.ObjCPropertyAttributeKind> ().Where (k => k != Nullability && (written & k) != 0)
				.Select (k => k == Getter ? "getter=" + decl.GetterName : k == Setter ? "setter=" + decl.SetterName : k.ToString ().ToLowerInvariant ()).ToList ();
			Comment (property, "@property " + (attributes.Count == 0 ? "" : "(" + string.Join (", ", attributes) + ") ") + decl.QualType + " " + decl.Name + ";");
			// Copy wins over Weak, Weak over Strong or Retain, and those over Assign or
			// UnsafeUnretained. When none is written, no ArgumentSemantic is given.
			var semantic = (written & Copy) != 0 ? "Copy" : (written & Weak) != 0 ? "Weak" : (written & (Strong | Retain)) != 0 ? "Strong" :
				(written & (Assign | UnsafeUnretained)) != 0 ? "Assign" : null;
			Export (property, decl.IsClassProperty, self == null && !decl.IsOptional, decl.Name, semantic);
			// A null_resettable property accepts null on set, so it gets [NullAllowed] too.
			if (IsNullable (decl.QualType) || (written & NullResettable) != 0)
				property.Attributes.Add (NullAllowed ());
			// A custom getter such as getter=isEnabled gets [Bind ("isEnabled")].
			if (decl.GetterName != decl.Name)
				property.Getter.Attributes.Add (Create ("Bind", decl.GetterName));
			// The default setter is "set" plus the Pascal-cased name plus ":", for example
			// "enabled" gives "setEnabled:". Any other setter selector gets a [Bind].
			if (property.Setter != null && decl.SetterName != "set" + Pascal (decl.Name) + ":")
				property.Setter.Attributes.Add (Create ("Bind", decl.SetterName));
			return property;
		}

		static void Export (EntityDeclaration member, bool isStatic, bool isAbstract, string selector, string semantic)
		{
			if (isStatic)
				member.Attributes.Add (Create ("Static"));
			if (isAbstract)
				member.Attributes.Add (Create ("Abstract"));
			// This yields for example [Export ("name", ArgumentSemantic.Copy)], added after any
			// [Static] and [Abstract].
			member.Attributes.Add (semantic == null ? Create ("Foundation.Export", selector) :
				Create ("Foundation.Export", selector, Member ("ObjCRuntime.ArgumentSemantic", semantic)));
		}

		static AttributeSection NullAllowed (string target = null)
		{
			var section = Create ("NullAllowed");
			// Target "return" gives [return: NullAllowed]; null gives plain [NullAllowed].
			section.AttributeTarget = target;
			return section;
		}

		// NSInteger and NSUInteger enums are [Native] long and ulong; options (flag_enum, or an
		// *_OPTIONS macro on the declaring line) are [Flags]. The names' common prefix is dropped.
		static TypeDeclaration BindEnum (EnumDecl decl)
		{
			var type = new TypeDeclaration { ClassType = ClassType.Enum, Name = TagName (decl), Modifiers = Modifiers.Public };
			var line = SourceLine (decl);
			// When the source line names the type, its text before '{' becomes the comment, for
			// example "typedef NS_ENUM(NSInteger, Foo)"; otherwise the comment is built from the
			// enum's name and type.
			Comment (type, line != null && line.Contains (type.Name) ? line.Split ('{') [0].Trim () : "enum " + type.Name + " : " + decl.IntegerQualType);
			// Strip keeps typedefs, so the NSInteger or NSUInteger name is still visible here.
			var typedef = (Strip (decl.IntegerQualType) as TypedefType)?.Decl?.Name;
			if (typedef == "NSInteger" || typedef == "NSUInteger") {
				type.Attributes.Add (Create ("ObjCRuntime.Native"));
				type.BaseTypes.Add (new PrimitiveType (typedef == "NSInteger" ? "long" : "ulong"));
			} else if (decl.IntegerQualType.Bind () is var integer && !(integer is PrimitiveType { Keyword: "int" })) {
				type.BaseTypes.Add (integer);
			}
			var cursor = decl.Cursor;
			// && binds tighter than ||, so either the _OPTIONS line or a flag_enum attribute alone
			// makes the enum [Flags].
			if (line != null && line.Contains ("_OPTIONS") || Enumerable.Range (0, cursor.NumAttrs).Any (i => cursor.GetAttr ((uint) i).AttrKind == CX_AttrKind.CX_AttrKind_FlagEnum))
				type.Attributes.Add (Create ("System.Flags"));

			var members = decl.Decls<EnumConstantDecl> ().Select (Bind).ToList ();
			var names = members.Select (m => m.Name).ToList ();
			// With several names, the prefix starts as their longest common prefix: FooBar and
			// FooBaz give "FooBa". A single name uses the type name only if it starts with it.
			var prefix = names.Count == 1 ? (names [0].StartsWith (type.Name, StringComparison.Ordinal) ? type.Name : "") :
				new string (names.Aggregate ((a, b) => new string (a.TakeWhile ((c, i) => i < b.Length && b [i] == c).ToArray ())).ToArray ());
			// The prefix shrinks until every name continues with an uppercase letter or '_'.
			// "FooBa" is followed by 'r', so it shrinks to "Foo" and the members become Bar and
			// Baz. A name no longer than the prefix, such as Foo beside FooBar, forces the prefix
			// down to "".
			while (prefix.Length > 0 && names.Any (n => n.Length <= prefix.Length || !(char.IsUpper (n [prefix.Length]) || n [prefix.Length] == '_')))
				prefix = prefix [..^1];
			foreach (var member in members) {
				// Leading underscores are trimmed after the prefix. A result that is empty or
				// starts with a digit keeps the full name: Foo_1 and Foo_2 would become "1" and
				// "2", so both stay as written.
				var name = member.Name.Substring (prefix.Length).TrimStart ('_');
				if (name.Length > 0 && !char.IsDigit (name [0]))
					member.Name = name;
				type.Members.Add (member);
			}
			return type;
		}

		static TypeDeclaration BindStruct (RecordDecl decl)
		{
			var type = new TypeDeclaration { ClassType = ClassType.Struct, Name = TagName (decl), Modifiers = Modifiers.Public };
			Comment (type, "struct " + type.Name);
			type.Attributes.Add (Create ("System.Runtime.InteropServices.StructLayout", Member ("System.Runtime.InteropServices.LayoutKind", "Sequential")));
			// Unnamed fields are skipped. Sequential layout keeps the remaining fields in C order.
			foreach (var field in decl.Fields.Where (f => !string.IsNullOrEmpty (f.Name))) {
				var member = new FieldDeclaration { Modifiers = Modifiers.Public, ReturnType = Map (field.QualType, null) };
				member.Variables.Add (new VariableInitializer (field.Name));
				type.Members.Add (member);
			}
			return type;
		}

		static DelegateDeclaration BindDelegate (TypedefDecl decl)
		{
			// Bind only calls this for typedefs that pass IsDelegate, so function is not null
			// here.
			var function = FunctionOf (decl.UnderlyingQualType);
			var spelling = decl.UnderlyingQualType.ToString ();
			var index = spelling.IndexOfAny (new [] { '^', '*' });
			var type = new DelegateDeclaration { Name = decl.Name, Modifiers = Modifiers.Public, ReturnType = Map (function.ReturnQualType, null) };
			// "void (^)(NSError *)" gets the name inserted after '^', giving "typedef void
			// (^Handler)(NSError *);".
			Comment (type, "typedef " + (index < 0 ? spelling + " " + decl.Name : spelling.Insert (index + 1, decl.Name)) + ";");
			// The prototype holds only types, so names come from the cursor. A missing or empty
			// name becomes arg plus the position, unlike in Signature.
			var names = ParameterNames (decl);
			var i = 0;
			foreach (var parameter in function.ParameterQualTypes) {
				type.Parameters.Add (BindParameter (parameter, i < names.Count && names [i].Length > 0 ? names [i] : "arg" + i, null));
				i++;
			}
			return type;
		}

		static PropertyDeclaration BindConstant (VarDecl decl)
		{
			var property = new PropertyDeclaration {
				Name = decl.Name,
				ReturnType = Map (decl.QualType, null, keepNSString: true),
				Getter = new Accessor ()
			};
			Comment (property, "extern " + decl.QualType + " " + decl.Name + ";");
			property.Attributes.Add (Create ("Foundation.Field", decl.Name, "__Internal"));
			if (IsNullable (decl.QualType))
				property.Attributes.Add (NullAllowed ());
			return property;
		}

		/// <summary>
		/// The leading space makes the comment render as "// text".
		/// </summary>
		static void Comment (AstNode node, string text) => node.AddChild (new Comment (" " + text), Roles.Comment);

		/// <summary>
		/// Only the first character changes: "title" becomes "Title".
		/// </summary>
		static string Pascal (string name) => string.IsNullOrEmpty (name) ? name : char.ToUpperInvariant (name [0]) + name.Substring (1);

		// The trimmed line a declaration starts on (its macro's line for NS_ENUM).
		static string SourceLine (Decl decl)
		{
			try {
				// Presumed lines are 1-based, hence Skip (Line - 1). The method returns null when
				// there is no location, the line is 0, the file is absent or reading fails.
				return decl.TryGetPresumedLoc (out var loc) && loc.Line > 0 && File.Exists (loc.FileName) ?
					File.ReadLines (loc.FileName).Skip (loc.Line - 1).FirstOrDefault ()?.Trim () : null;
			} catch (IOException) {
				return null;
			}
		}

		// A block or function pointer typedef's parameter names, from its children.
		static unsafe List<string> ParameterNames (Decl decl)
		{
			var names = new List<string> ();
			// Returning Continue visits direct children only, collecting the ParmDecl spellings in
			// declaration order.
			decl.Cursor.VisitChildren ((cursor, parent, data) => {
				if (cursor.Kind == CXCursorKind.CXCursor_ParmDecl) {
					using (var spelling = cursor.Spelling)
						names.Add (spelling.ToString ());
				}
				return CXChildVisitResult.CXChildVisit_Continue;
			}, default (CXClientData));
			return names;
		}
	}
}
