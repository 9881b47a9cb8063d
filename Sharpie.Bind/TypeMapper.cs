using System;
using System.Linq;
using System.Text.RegularExpressions;

using Clang.Ast;
using ClangSharp.Interop;

using ICSharpCode.NRefactory.CSharp;

using Type = Clang.Ast.Type;

namespace Sharpie.Bind
{
	/// <summary>
	/// Maps C and Objective-C types to the C# types of the binding definitions. Types declared in
	/// a system framework are qualified by its namespace (Foundation.NSObject, UIKit.UIView), so
	/// that GenerateUsingStatementsMassager can add the usings; types of the bound headers are not.
	/// Pointers that are not objects, blocks or out parameters become IntPtr.
	/// </summary>
	public static class TypeMapper
	{
		/// <summary>
		/// The C# type of a C type, e.g. unsigned int is uint, NSInteger is nint.
		/// </summary>
		public static AstType Bind (this QualType qt) => Map (qt, null);

		/// <summary>
		/// selfType is the type instancetype stands for; with keepNSString, NSString stays NSString
		/// (for [Field] constants) instead of string.
		/// </summary>
		internal static AstType Map (QualType qt, string selfType, bool keepNSString = false)
		{
			var type = qt.Type;
			switch (type) {
			case null:
				return Primitive ("void");
			case AttributedType attributed:
				return Map (attributed.ModifiedQualType, selfType, keepNSString);
			case ParenType paren:
				return Map (paren.InnerQualType, selfType, keepNSString);
			case ElaboratedType elaborated:
				return Map (elaborated.NamedQualType, selfType, keepNSString);
			case TypedefType typedef:
				return MapTypedef (typedef, selfType, keepNSString);
			case BuiltinType builtin:
				return MapBuiltin (builtin.Kind);
			case ObjCObjectPointerType objc:
				return MapObject (objc, selfType, keepNSString);
			case BlockPointerType block:
				return MapBlock (Strip (block.PointeeQualType) as FunctionProtoType, selfType);
			case TagType tag when TagName (tag.Decl) != null:
				return Named (TagName (tag.Decl), tag.Decl);
			case ObjCTypeParamType _:
				return AstType.Create ("Foundation.NSObject");
			case ConstantArrayType array:
				return Map (array.ElementQualType, selfType).MakeArrayType ();
			default:
				return AstType.Create ("System.IntPtr");
			}
		}

		static AstType MapTypedef (TypedefType typedef, string selfType, bool keepNSString)
		{
			var decl = typedef.Decl;
			switch (decl.Name) {
			case "BOOL": return Primitive ("bool");
			case "NSInteger": return Primitive ("nint");
			case "NSUInteger": return Primitive ("nuint");
			case "CGFloat": return Primitive ("nfloat");
			case "id": return AstType.Create ("Foundation.NSObject");
			case "SEL": return AstType.Create ("ObjCRuntime.Selector");
			case "Class": return AstType.Create ("ObjCRuntime.Class");
			case "instancetype": return selfType != null ? new SimpleType (selfType) : AstType.Create ("Foundation.NSObject");
			}
			var underlying = Strip (decl.UnderlyingQualType);
			if (underlying is TagType tag)
				return Named (TagName (tag.Decl) ?? decl.Name, tag.Decl);
			if (IsDelegate (decl))
				return Named (decl.Name, decl);
			return Map (decl.UnderlyingQualType, selfType, keepNSString);
		}

		static AstType MapBuiltin (BuiltinTypeKind kind)
		{
			switch (kind) {
			case BuiltinTypeKind.Void: return Primitive ("void");
			case BuiltinTypeKind.Bool: return Primitive ("bool");
			case BuiltinTypeKind.Char_S:
			case BuiltinTypeKind.SChar: return Primitive ("sbyte");
			case BuiltinTypeKind.Char_U:
			case BuiltinTypeKind.UChar: return Primitive ("byte");
			case BuiltinTypeKind.Char16: return Primitive ("char");
			case BuiltinTypeKind.Short: return Primitive ("short");
			case BuiltinTypeKind.UShort: return Primitive ("ushort");
			case BuiltinTypeKind.Int: return Primitive ("int");
			case BuiltinTypeKind.WChar:
			case BuiltinTypeKind.Char32:
			case BuiltinTypeKind.UInt: return Primitive ("uint");
			case BuiltinTypeKind.Long: return Primitive ("nint");
			case BuiltinTypeKind.ULong: return Primitive ("nuint");
			case BuiltinTypeKind.LongLong: return Primitive ("long");
			case BuiltinTypeKind.ULongLong: return Primitive ("ulong");
			case BuiltinTypeKind.Float: return Primitive ("float");
			case BuiltinTypeKind.Double:
			case BuiltinTypeKind.LongDouble: return Primitive ("double");
			case BuiltinTypeKind.ObjCId: return AstType.Create ("Foundation.NSObject");
			case BuiltinTypeKind.ObjCClass: return AstType.Create ("ObjCRuntime.Class");
			case BuiltinTypeKind.ObjCSel: return AstType.Create ("ObjCRuntime.Selector");
			default: return AstType.Create ("System.IntPtr");
			}
		}

		/// <summary>
		/// id is NSObject, id&lt;P&gt; is IP (the binding generator's protocol interface), NSString is
		/// string, NSArray&lt;T&gt; is T [], any other class pointer is the class.
		/// </summary>
		static AstType MapObject (ObjCObjectPointerType objc, string selfType, bool keepNSString)
		{
			var objectType = Strip (objc.PointeeQualType) as ObjCObjectType;
			var iface = objc.InterfaceDecl;
			if (iface == null) {
				if (objectType != null && objectType.NativeType.ObjCObjectBaseType.kind == CXTypeKind.CXType_ObjCClass)
					return AstType.Create ("ObjCRuntime.Class");
				var protocol = objc.Protocols.FirstOrDefault (p => p != null && p.Name != "NSObject");
				return protocol == null ? AstType.Create ("Foundation.NSObject") : Named ("I" + protocol.Name, protocol);
			}
			switch (iface.Name) {
			case "NSString":
				if (!keepNSString)
					return Primitive ("string");
				break;
			case "NSArray":
				var element = objectType?.TypeArgs.FirstOrDefault () ?? default;
				if (!element.IsNull)
					return Map (element, selfType).MakeArrayType ();
				break;
			}
			return Named (iface.Name, iface);
		}

		/// <summary>
		/// An unnamed block type: System.Action&lt;...&gt; or System.Func&lt;..., R&gt;.
		/// </summary>
		static AstType MapBlock (FunctionProtoType function, string selfType)
		{
			if (function == null)
				return AstType.Create ("System.IntPtr");
			var arguments = function.ParameterQualTypes.Select (p => Map (p, selfType)).ToList ();
			var result = Map (function.ReturnQualType, selfType);
			var isVoid = result is PrimitiveType primitive && primitive.Keyword == "void";
			if (!isVoid)
				arguments.Add (result);
			var type = (MemberType) AstType.Create (isVoid ? "System.Action" : "System.Func");
			type.TypeArguments.AddRange (arguments);
			return type;
		}

		/// <summary>
		/// Whether a typedef names a block or function pointer type, bound as a delegate.
		/// </summary>
		internal static bool IsDelegate (TypedefNameDecl decl) => FunctionOf (decl.UnderlyingQualType) != null;

		/// <summary>
		/// The function type of a block or function pointer type.
		/// </summary>
		internal static FunctionProtoType FunctionOf (QualType qt)
		{
			switch (Strip (qt)) {
			case BlockPointerType block: return Strip (block.PointeeQualType) as FunctionProtoType;
			case PointerType pointer: return Strip (pointer.PointeeQualType) as FunctionProtoType;
			default: return null;
			}
		}

		/// <summary>
		/// The type without parens, attributes and elaboration (typedefs are kept).
		/// </summary>
		internal static Type Strip (QualType qt)
		{
			var type = qt.Type;
			while (true) {
				switch (type) {
				case AttributedType attributed: type = attributed.ModifiedQualType.Type; break;
				case ParenType paren: type = paren.InnerQualType.Type; break;
				case ElaboratedType elaborated: type = elaborated.NamedQualType.Type; break;
				default: return type;
				}
			}
		}

		/// <summary>
		/// The name of a typedef'd type as written (NSInteger), or null.
		/// </summary>
		internal static string TypedefName (QualType qt) => (Strip (qt) as TypedefType)?.Decl?.Name;

		/// <summary>
		/// The element type of an out parameter (NSError **) or null.
		/// </summary>
		internal static ObjCObjectPointerType OutObject (QualType qt) => Strip (qt) is PointerType pointer ? Strip (pointer.PointeeQualType) as ObjCObjectPointerType : null;

		internal static bool IsNullable (QualType qt) => qt.Nullability == NullabilityKind.Nullable || qt.Nullability == NullabilityKind.NullableResult;

		/// <summary>
		/// The name of a tag, or of the typedef naming an anonymous one; null for an anonymous tag.
		/// </summary>
		internal static string TagName (TagDecl decl) => decl?.Name ?? decl?.TypedefNameForAnonDecl?.Name;

		static AstType Primitive (string keyword) => new PrimitiveType (keyword);

		internal static AstType Named (string name, Decl decl)
		{
			var ns = FrameworkNamespace (decl);
			return AstType.Create (ns == null ? name : ns + "." + name);
		}

		/// <summary>
		/// The C# namespace of a declaration in a system framework (from its X.framework path;
		/// the Objective-C runtime's NSObject is Foundation's), or null.
		/// </summary>
		internal static string FrameworkNamespace (Decl decl)
		{
			if (decl == null || !decl.AstContext.SourceManager.IsInSystemHeader (decl.SourceLocation) || !decl.TryGetPresumedLoc (out var loc))
				return null;
			var match = Regex.Match (loc.FileName, @"([A-Za-z0-9_]+)\.framework/(?!.*\.framework/)");
			if (match.Success)
				return match.Groups [1].Value == "QuartzCore" ? "CoreAnimation" : match.Groups [1].Value;
			return loc.FileName.Contains ("/objc/") ? "Foundation" : null;
		}
	}
}
