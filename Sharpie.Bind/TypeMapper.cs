/*
 * Maps Clang QualTypes to NRefactory AstTypes. Map strips sugar with Strip and then dispatches:
 * typedefs by name to primitives and runtime types, builtins by kind, and object pointers to
 * classes, protocol interfaces or arrays. Blocks become Action or Func, named tags keep their
 * names, and anything else becomes IntPtr. BindingGenerator shares Named, IsDelegate, FunctionOf,
 * IsNullable and TagName.
 */
using System.Linq;
using System.Text.RegularExpressions;

using Clang.Ast;
using ClangSharp.Interop;

using ICSharpCode.NRefactory.CSharp;

using static Clang.Ast.BuiltinTypeKind;

using Type = Clang.Ast.Type;

namespace Sharpie.Bind
{
	// Types declared in a system framework are qualified by its namespace (Foundation.NSObject)
	// for GenerateUsingStatementsMassager; those of the bound headers are not. Pointers that are
	// not objects, blocks or out parameters become IntPtr.
	public static class TypeMapper
	{
		public static AstType Bind (this QualType qt) => Map (qt, null);

		// selfType is what instancetype stands for; with keepNSString (for [Field] constants),
		// NSString is not string.
		internal static AstType Map (QualType qt, string selfType, bool keepNSString = false)
		{
			switch (Strip (qt)) {
			case null:
				// A null type after stripping maps to void.
				return Primitive ("void");
			case TypedefType typedef:
				return MapTypedef (typedef.Decl, selfType, keepNSString);
			case BuiltinType builtin:
				return MapBuiltin (builtin.Kind);
			case ObjCObjectPointerType objc:
				return MapObject (objc, selfType, keepNSString);
			case BlockPointerType block:
				return MapBlock (Strip (block.PointeeQualType) as FunctionProtoType, selfType);
			case TagType tag when TagName (tag.Decl) != null:
				return Named (TagName (tag.Decl), tag.Decl);
			case ObjCTypeParamType:
				return AstType.Create ("Foundation.NSObject");
			case ConstantArrayType array:
				// A fixed array such as int[4] becomes int [] without its length, and keepNSString
				// is not passed on to the element.
				return Map (array.ElementQualType, selfType).MakeArrayType ();
			default:
				return AstType.Create ("System.IntPtr");
			}
		}

		static AstType MapTypedef (TypedefNameDecl decl, string selfType, bool keepNSString)
		{
			// Well-known typedefs are matched by name before their underlying type, so BOOL
			// becomes bool rather than its char type.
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
			if (Strip (decl.UnderlyingQualType) is TagType tag)
				return Named (TagName (tag.Decl) ?? decl.Name, tag.Decl);
			// Block and function pointer typedefs keep their name to match the delegate
			// BindingGenerator emits. Other typedefs resolve through their underlying type.
			return IsDelegate (decl) ? Named (decl.Name, decl) : Map (decl.UnderlyingQualType, selfType, keepNSString);
		}

		static AstType MapBuiltin (BuiltinTypeKind kind)
		{
			// C long and unsigned long follow pointer size on LP64 targets, hence nint and nuint.
			// wchar_t and char32_t are 32-bit unsigned.
			var keyword = kind switch {
				Void => "void",
				Bool => "bool",
				Char_S or SChar => "sbyte",
				Char_U or UChar => "byte",
				Char16 => "char",
				Short => "short",
				UShort => "ushort",
				Int => "int",
				WChar or Char32 or UInt => "uint",
				Long => "nint",
				ULong => "nuint",
				LongLong => "long",
				ULongLong => "ulong",
				Float => "float",
				Double or LongDouble => "double",
				_ => null
			};
			return keyword != null ? Primitive (keyword) : AstType.Create (kind switch {
				ObjCId => "Foundation.NSObject",
				ObjCClass => "ObjCRuntime.Class",
				ObjCSel => "ObjCRuntime.Selector",
				_ => "System.IntPtr"
			});
		}

		// id<P> is IP (the protocol's interface), NSArray<T> is T [].
		static AstType MapObject (ObjCObjectPointerType objc, string selfType, bool keepNSString)
		{
			var objectType = Strip (objc.PointeeQualType) as ObjCObjectType;
			var iface = objc.InterfaceDecl;
			if (iface == null) {
				// Without an interface, a Class pointer becomes Class, and id<P> becomes the
				// interface of the first protocol other than NSObject. Plain id becomes NSObject.
				if (objectType != null && objectType.NativeType.ObjCObjectBaseType.kind == CXTypeKind.CXType_ObjCClass)
					return AstType.Create ("ObjCRuntime.Class");
				var protocol = objc.Protocols.FirstOrDefault (p => p != null && p.Name != "NSObject");
				return protocol == null ? AstType.Create ("Foundation.NSObject") : Named ("I" + protocol.Name, protocol);
			}
			if (iface.Name == "NSString" && !keepNSString)
				return Primitive ("string");
			// NSArray<NSString *> gives string []. NSArray without type arguments stays NSArray.
			var element = iface.Name == "NSArray" ? objectType?.TypeArgs.FirstOrDefault () ?? default : default;
			return element.IsNull ? Named (iface.Name, iface) : Map (element, selfType).MakeArrayType ();
		}

		// An unnamed block type: System.Action<...> or System.Func<..., R>.
		static AstType MapBlock (FunctionProtoType function, string selfType)
		{
			if (function == null)
				return AstType.Create ("System.IntPtr");
			// void (^)(BOOL, NSError *) becomes System.Action<bool, Foundation.NSError>, and int
			// (^)(id) becomes System.Func<Foundation.NSObject, int>.
			var arguments = function.ParameterQualTypes.Select (p => Map (p, selfType)).ToList ();
			var result = Map (function.ReturnQualType, selfType);
			var isVoid = result is PrimitiveType { Keyword: "void" };
			if (!isVoid)
				arguments.Add (result);
			var type = (MemberType) AstType.Create (isVoid ? "System.Action" : "System.Func");
			type.TypeArguments.AddRange (arguments);
			return type;
		}

		internal static bool IsDelegate (TypedefNameDecl decl) => FunctionOf (decl.UnderlyingQualType) != null;

		// The function type of a block or function pointer type.
		internal static FunctionProtoType FunctionOf (QualType qt) => Strip (qt) switch {
			BlockPointerType block => Strip (block.PointeeQualType) as FunctionProtoType,
			PointerType pointer => Strip (pointer.PointeeQualType) as FunctionProtoType,
			_ => null
		};

		// Without parens, attributes and elaboration (typedefs are kept).
		internal static Type Strip (QualType qt)
		{
			var type = qt.Type;
			// Layers are peeled until none of the three kinds remains. Typedefs are kept so that
			// names like NSInteger stay visible.
			while (true) {
				switch (type) {
				case AttributedType attributed: type = attributed.ModifiedQualType.Type; break;
				case ParenType paren: type = paren.InnerQualType.Type; break;
				case ElaboratedType elaborated: type = elaborated.NamedQualType.Type; break;
				default: return type;
				}
			}
		}

		internal static bool IsNullable (QualType qt) => qt.Nullability == NullabilityKind.Nullable || qt.Nullability == NullabilityKind.NullableResult;

		// An anonymous tag's name is that of the typedef naming it.
		internal static string TagName (TagDecl decl) => decl?.Name ?? decl?.TypedefNameForAnonDecl?.Name;

		static AstType Primitive (string keyword) => new PrimitiveType (keyword);

		// A system framework's declaration is qualified by the framework (QuartzCore is
		// CoreAnimation; the Objective-C runtime's NSObject is Foundation's).
		internal static AstType Named (string name, Decl decl)
		{
			string ns = null;
			// Only declarations in system headers get a namespace.
			if (decl != null && decl.AstContext.SourceManager.IsInSystemHeader (decl.SourceLocation) && decl.TryGetPresumedLoc (out var loc)) {
				// The lookahead picks the last ".framework/" in the path, so a nested framework
				// gives its innermost name. ".../Foundation.framework/Headers/NSArray.h" yields
				// Foundation.NSArray.
				var match = Regex.Match (loc.FileName, @"([A-Za-z0-9_]+)\.framework/(?!.*\.framework/)");
				// A system header outside any framework and outside /objc/ gets no namespace.
				ns = match.Success ? (match.Groups [1].Value == "QuartzCore" ? "CoreAnimation" : match.Groups [1].Value) :
					loc.FileName.Contains ("/objc/") ? "Foundation" : null;
			}
			return AstType.Create (ns == null ? name : ns + "." + name);
		}
	}
}
