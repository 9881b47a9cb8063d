using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Clang.Ast;
using ClangSharp.Interop;

using ObjCPropertyAttributeKind = Clang.Ast.ObjCPropertyAttributeKind;

using ICSharpCode.NRefactory.CSharp;

using Sharpie.Bind.Attributes;

using static Sharpie.Bind.Attributes.BindingAttributes;

namespace Sharpie.Bind
{
	/// <summary>
	/// Turns declarations into the nodes of the binding definitions, each with a comment line
	/// showing the native declaration.
	/// </summary>
	public static class BindingGenerator
	{
		/// <summary>
		/// The enum member of a constant, with its value (typed after the enum's C# type).
		/// </summary>
		public static EnumMemberDeclaration Bind (EnumConstantDecl decl)
		{
			object value = decl.Value;
			var integer = (decl.DeclContext as EnumDecl)?.IntegerQualType ?? default;
			if (!integer.IsNull) {
				switch ((integer.Bind () as PrimitiveType)?.Keyword) {
				case "uint": value = (uint) decl.UnsignedValue; break;
				case "ulong": case "nuint": value = decl.UnsignedValue; break;
				case "int": value = (int) decl.Value; break;
				}
			}
			return new EnumMemberDeclaration { Name = decl.Name, Initializer = new PrimitiveExpression (value) };
		}

		/// <summary>
		/// Binds a top-level declaration into the result: interfaces, protocols and categories into
		/// the API; enums, structs and delegates into the types; functions into CFunctions and
		/// extern variables into Constants.
		/// </summary>
		internal static void Bind (Decl decl, BindingResult result)
		{
			switch (decl) {
			case LinkageSpecDecl linkage:
				foreach (var child in linkage.Decls)
					Bind (child, result);
				break;
			case ObjCInterfaceDecl iface when iface.IsDefinition ():
				result.Api.Add (BindInterface (iface, null));
				break;
			case ObjCProtocolDecl protocol when protocol.IsDefinition ():
				result.Api.Add (new TypeDeclaration { ClassType = ClassType.Interface, Name = "I" + protocol.Name });
				result.Api.Add (BindInterface (protocol, null));
				break;
			case ObjCCategoryDecl category when !category.IsClassExtension && category.ClassInterface != null:
				result.Api.Add (BindInterface (category, null));
				break;
			case EnumDecl enumDecl when enumDecl.IsCompleteDefinition && TypeMapper.TagName (enumDecl) != null:
				result.Types.Add (BindEnum (enumDecl));
				break;
			case RecordDecl record when record.Kind == DeclKind.Record && record.IsCompleteDefinition && record.TagKind == TagDeclKind.Struct && TypeMapper.TagName (record) != null:
				result.Types.Add (BindStruct (record));
				break;
			case TypedefDecl typedef when TypeMapper.IsDelegate (typedef):
				result.Types.Add (BindDelegate (typedef));
				break;
			case FunctionDecl function when !function.IsStatic && !function.IsInline:
				if (result.CFunctions == null) {
					result.CFunctions = new TypeDeclaration { ClassType = ClassType.Class, Name = "CFunctions", Modifiers = Modifiers.Static };
				}
				result.CFunctions.Members.Add (BindFunction (function));
				break;
			case VarDecl variable when variable.IsExtern:
				if (result.Constants == null) {
					result.Constants = new TypeDeclaration { ClassType = ClassType.Interface, Name = "Constants", Modifiers = Modifiers.Partial };
					result.Constants.Attributes.Add (Create ("Static"));
					result.Constants.Attributes.Add (Verify (VerifyHint.ConstantsInterfaceAssociation));
				}
				result.Constants.Members.Add (BindConstant (variable));
				break;
			}
		}

		/// <summary>
		/// An @interface, @protocol or category as an interface; with only, just that member.
		/// </summary>
		internal static TypeDeclaration BindInterface (ObjCContainerDecl decl, Decl only)
		{
			var type = new TypeDeclaration { ClassType = ClassType.Interface, Name = decl.Name };
			IEnumerable<ObjCProtocolDecl> protocols;
			string self = decl.Name;
			switch (decl) {
			case ObjCInterfaceDecl iface:
				protocols = iface.Protocols;
				var super = iface.SuperClass;
				Comment (type, "@interface " + decl.Name + (super == null ? "" : " : " + super.Name) + ProtocolList (protocols));
				if (super != null)
					type.Attributes.Add (Create ("BaseType", TypeMapper.Named (super.Name, super)));
				break;
			case ObjCCategoryDecl category:
				protocols = category.Protocols;
				self = category.ClassInterface.Name;
				type.Name = self + "_" + decl.Name;
				Comment (type, "@interface " + self + " (" + decl.Name + ")" + ProtocolList (protocols));
				type.Attributes.Add (Create ("Category"));
				type.Attributes.Add (Create ("BaseType", TypeMapper.Named (self, category.ClassInterface)));
				break;
			default:
				protocols = ((ObjCProtocolDecl) decl).Protocols;
				self = null;
				Comment (type, "@protocol " + decl.Name + ProtocolList (protocols));
				type.Attributes.Add (Create ("Foundation.Protocol"));
				break;
			}
			foreach (var protocol in protocols.Where (p => p != null && p.Name != "NSObject"))
				type.BaseTypes.Add (TypeMapper.Named (protocol.Name, protocol));

			var inProtocol = decl is ObjCProtocolDecl;
			var accessors = new HashSet<string> (decl.Properties.SelectMany (p => new [] { p.GetterName, p.SetterName }).Where (n => n != null));
			foreach (var member in decl.Decls) {
				if (only != null && member != only)
					continue;
				if (member is ObjCPropertyDecl property)
					type.Members.Add (BindProperty (property, self, inProtocol));
				else if (member is ObjCMethodDecl method && (only != null || !accessors.Contains (method.Selector)))
					type.Members.Add (BindMethod (method, self, inProtocol));
			}
			return type;
		}

		static string ProtocolList (IEnumerable<ObjCProtocolDecl> protocols)
		{
			var names = protocols.Where (p => p != null).Select (p => p.Name).ToList ();
			return names.Count == 0 ? "" : " <" + string.Join (", ", names) + ">";
		}

		static EntityDeclaration BindMethod (ObjCMethodDecl decl, string self, bool inProtocol)
		{
			var selector = decl.Selector;
			var isConstructor = decl.IsInstanceMethod && HasPrefix (selector, "init") &&
				TypeMapper.Strip (decl.ReturnQualType) is ObjCObjectPointerType or TypedefType { Decl.Name: "instancetype" or "id" };
			var parts = selector.Split (':');
			var method = new MethodDeclaration {
				Name = isConstructor ? "Constructor" : Pascal (parts [0]),
				ReturnType = isConstructor ? AstType.Create ("ObjCRuntime.NativeHandle") : TypeMapper.Map (decl.ReturnQualType, self)
			};
			var native = decl.Parameters.Select ((p, i) => parts [i] + ":(" + p.QualType + ")" + p.Name);
			Comment (method, (decl.IsClassMethod ? "+" : "-") + "(" + decl.ReturnQualType + ")" +
				(decl.Parameters.Count == 0 ? selector : string.Join (" ", native)) + (decl.IsVariadic ? ", ..." : "") + ";");
			Common (method, decl.IsClassMethod, inProtocol && !decl.IsOptional, selector, null);
			if (!isConstructor && TypeMapper.IsNullable (decl.ReturnQualType))
				method.Attributes.Add (NullAllowed ("return"));
			foreach (var parameter in decl.Parameters)
				method.Parameters.Add (BindParameter (parameter.QualType, parameter.Name, self));
			if (decl.IsVariadic)
				method.Parameters.Add (new ParameterDeclaration (AstType.Create ("System.IntPtr"), "varArgs"));
			return method;
		}

		static ParameterDeclaration BindParameter (QualType qt, string name, string self)
		{
			var outObject = TypeMapper.OutObject (qt);
			var parameter = outObject != null ?
				new ParameterDeclaration (TypeMapper.Map (((PointerType) TypeMapper.Strip (qt)).PointeeQualType, self), name, ParameterModifier.Out) :
				new ParameterDeclaration (TypeMapper.Map (qt, self), name);
			if (TypeMapper.IsNullable (qt))
				parameter.Attributes.Add (NullAllowed ());
			return parameter;
		}

		static EntityDeclaration BindProperty (ObjCPropertyDecl decl, string self, bool inProtocol)
		{
			var property = new PropertyDeclaration {
				Name = Pascal (decl.Name),
				ReturnType = TypeMapper.Map (decl.QualType, self),
				Getter = new Accessor (),
				Setter = decl.IsReadOnly ? null : new Accessor ()
			};
			var written = decl.WrittenAttributes;
			var attributes = new List<string> ();
			foreach (ObjCPropertyAttributeKind kind in Enum.GetValues<ObjCPropertyAttributeKind> ()) {
				if (kind != ObjCPropertyAttributeKind.NoAttr && kind != ObjCPropertyAttributeKind.Nullability && (written & kind) != 0)
					attributes.Add (kind == ObjCPropertyAttributeKind.Getter ? "getter=" + decl.GetterName :
						kind == ObjCPropertyAttributeKind.Setter ? "setter=" + decl.SetterName : kind.ToString ().ToLowerInvariant ());
			}
			Comment (property, "@property " + (attributes.Count == 0 ? "" : "(" + string.Join (", ", attributes) + ") ") + decl.QualType + " " + decl.Name + ";");

			string semantic = null;
			if ((written & ObjCPropertyAttributeKind.Copy) != 0)
				semantic = "Copy";
			else if ((written & ObjCPropertyAttributeKind.Weak) != 0)
				semantic = "Weak";
			else if ((written & (ObjCPropertyAttributeKind.Strong | ObjCPropertyAttributeKind.Retain)) != 0)
				semantic = "Strong";
			else if ((written & (ObjCPropertyAttributeKind.Assign | ObjCPropertyAttributeKind.UnsafeUnretained)) != 0)
				semantic = "Assign";
			Common (property, decl.IsClassProperty, inProtocol && !decl.IsOptional, decl.Name, semantic);
			if (TypeMapper.IsNullable (decl.QualType) || (written & ObjCPropertyAttributeKind.NullResettable) != 0)
				property.Attributes.Add (NullAllowed ());
			if (decl.GetterName != decl.Name)
				property.Getter.Attributes.Add (Create ("Bind", decl.GetterName));
			if (property.Setter != null && decl.SetterName != "set" + Pascal (decl.Name) + ":")
				property.Setter.Attributes.Add (Create ("Bind", decl.SetterName));
			return property;
		}

		/// <summary>
		/// [Static], [Abstract] and [Export ("selector"[, ArgumentSemantic.X])].
		/// </summary>
		static void Common (EntityDeclaration member, bool isStatic, bool isAbstract, string selector, string semantic)
		{
			if (isStatic)
				member.Attributes.Add (Create ("Static"));
			if (isAbstract)
				member.Attributes.Add (Create ("Abstract"));
			member.Attributes.Add (semantic == null ? Create ("Foundation.Export", selector) :
				Create ("Foundation.Export", selector, Member ("ObjCRuntime.ArgumentSemantic", semantic)));
		}

		static AttributeSection NullAllowed (string target = null)
		{
			var section = Create ("NullAllowed");
			section.AttributeTarget = target;
			return section;
		}

		/// <summary>
		/// NSInteger and NSUInteger enums are long and ulong with [Native]; options are [Flags]
		/// (Clang's flag_enum attribute, or an *_OPTIONS macro on the declaring line). The common
		/// prefix of the constants' names is dropped.
		/// </summary>
		static TypeDeclaration BindEnum (EnumDecl decl)
		{
			var type = new TypeDeclaration { ClassType = ClassType.Enum, Name = TypeMapper.TagName (decl), Modifiers = Modifiers.Public };
			var line = SourceLine (decl);
			Comment (type, line != null && line.Contains (type.Name) ? line.Split ('{') [0].Trim () : "enum " + type.Name + " : " + decl.IntegerQualType);
			var isFlags = line != null && line.Contains ("_OPTIONS") || HasAttr (decl, CX_AttrKind.CX_AttrKind_FlagEnum);
			var typedef = TypeMapper.TypedefName (decl.IntegerQualType);
			if (typedef == "NSInteger" || typedef == "NSUInteger") {
				type.Attributes.Add (Create ("ObjCRuntime.Native"));
				type.BaseTypes.Add (new PrimitiveType (typedef == "NSInteger" ? "long" : "ulong"));
			} else {
				var integer = decl.IntegerQualType.Bind ();
				if (!(integer is PrimitiveType primitive && primitive.Keyword == "int"))
					type.BaseTypes.Add (integer);
			}
			if (isFlags)
				type.Attributes.Add (Create ("System.Flags"));

			var members = decl.Decls<EnumConstantDecl> ().Select (Bind).ToList ();
			var names = members.Select (m => m.Name).ToList ();
			var prefix = names.Count == 1 ? (names [0].StartsWith (type.Name, StringComparison.Ordinal) ? type.Name : "") :
				new string (names.Aggregate ((a, b) => new string (a.TakeWhile ((c, i) => i < b.Length && b [i] == c).ToArray ())).ToArray ());
			while (prefix.Length > 0 && names.Any (n => n.Length <= prefix.Length || !(char.IsUpper (n [prefix.Length]) || n [prefix.Length] == '_')))
				prefix = prefix.Substring (0, prefix.Length - 1);
			foreach (var member in members) {
				var name = member.Name.Substring (prefix.Length).TrimStart ('_');
				if (name.Length > 0 && !char.IsDigit (name [0]))
					member.Name = name;
				type.Members.Add (member);
			}
			return type;
		}

		static TypeDeclaration BindStruct (RecordDecl decl)
		{
			var type = new TypeDeclaration { ClassType = ClassType.Struct, Name = TypeMapper.TagName (decl), Modifiers = Modifiers.Public };
			Comment (type, "struct " + type.Name);
			type.Attributes.Add (Create ("System.Runtime.InteropServices.StructLayout", Member ("System.Runtime.InteropServices.LayoutKind", "Sequential")));
			foreach (var field in decl.Fields.Where (f => !string.IsNullOrEmpty (f.Name))) {
				var member = new FieldDeclaration { Modifiers = Modifiers.Public, ReturnType = TypeMapper.Map (field.QualType, null) };
				member.Variables.Add (new VariableInitializer (field.Name));
				type.Members.Add (member);
			}
			return type;
		}

		static DelegateDeclaration BindDelegate (TypedefDecl decl)
		{
			var function = TypeMapper.FunctionOf (decl.UnderlyingQualType);
			var spelling = decl.UnderlyingQualType.ToString ();
			var index = spelling.IndexOfAny (new [] { '^', '*' });
			var type = new DelegateDeclaration { Name = decl.Name, Modifiers = Modifiers.Public, ReturnType = TypeMapper.Map (function.ReturnQualType, null) };
			Comment (type, "typedef " + (index < 0 ? spelling + " " + decl.Name : spelling.Insert (index + 1, decl.Name)) + ";");
			var names = ParameterNames (decl);
			var i = 0;
			foreach (var parameter in function.ParameterQualTypes) {
				type.Parameters.Add (BindParameter (parameter, i < names.Count && names [i].Length > 0 ? names [i] : "arg" + i, null));
				i++;
			}
			return type;
		}

		static MethodDeclaration BindFunction (FunctionDecl decl)
		{
			var method = new MethodDeclaration {
				Name = decl.Name,
				Modifiers = Modifiers.Static | Modifiers.Extern,
				ReturnType = TypeMapper.Map (decl.ReturnQualType, null)
			};
			Comment (method, "extern " + decl.ReturnQualType + " " + decl.Name + " (" +
				string.Join (", ", decl.Parameters.Select (p => (p.QualType + " " + p.Name).Trim ())) + (decl.IsVariadic ? ", ..." : "") + ");");
			method.Attributes.Add (Create ("System.Runtime.InteropServices.DllImport", "__Internal"));
			method.Attributes.Add (Verify (VerifyHint.PlatformInvoke));
			if (TypeMapper.IsNullable (decl.ReturnQualType))
				method.Attributes.Add (NullAllowed ("return"));
			var i = 0;
			foreach (var parameter in decl.Parameters)
				method.Parameters.Add (BindParameter (parameter.QualType, string.IsNullOrEmpty (parameter.Name) ? "arg" + i++ : parameter.Name, null));
			if (decl.IsVariadic)
				method.Parameters.Add (new ParameterDeclaration (AstType.Create ("System.IntPtr"), "varArgs"));
			return method;
		}

		static PropertyDeclaration BindConstant (VarDecl decl)
		{
			var property = new PropertyDeclaration {
				Name = decl.Name,
				ReturnType = TypeMapper.Map (decl.QualType, null, keepNSString: true),
				Getter = new Accessor ()
			};
			Comment (property, "extern " + decl.QualType + " " + decl.Name + ";");
			property.Attributes.Add (Create ("Foundation.Field", decl.Name, "__Internal"));
			if (TypeMapper.IsNullable (decl.QualType))
				property.Attributes.Add (NullAllowed ());
			return property;
		}

		static void Comment (AstNode node, string text) => node.AddChild (new Comment (" " + text), Roles.Comment);

		static bool HasPrefix (string selector, string prefix)
		{
			return selector.StartsWith (prefix, StringComparison.Ordinal) && (selector.Length == prefix.Length || !char.IsLower (selector [prefix.Length]));
		}

		internal static string Pascal (string name) => string.IsNullOrEmpty (name) ? name : char.ToUpperInvariant (name [0]) + name.Substring (1);

		static bool HasAttr (Decl decl, CX_AttrKind kind)
		{
			for (uint i = 0; i < decl.Cursor.NumAttrs; i++) {
				if (decl.Cursor.GetAttr (i).AttrKind == kind)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The text of the line a declaration starts on (its macro's line for NS_ENUM), trimmed.
		/// </summary>
		static string SourceLine (Decl decl)
		{
			try {
				return decl.TryGetPresumedLoc (out var loc) && loc.Line > 0 && File.Exists (loc.FileName) ?
					File.ReadLines (loc.FileName).Skip (loc.Line - 1).FirstOrDefault ()?.Trim () : null;
			} catch (IOException) {
				return null;
			}
		}

		/// <summary>
		/// The names of the parameters of a block or function pointer typedef, from its children.
		/// </summary>
		static unsafe List<string> ParameterNames (Decl decl)
		{
			var names = new List<string> ();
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
