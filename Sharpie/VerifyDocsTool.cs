/*
 * Prints each VerifyHint with what to check for it, wrapped to the console width. Run lists every
 * hint without counts; other callers use PrintVerifyHint for a single hint with its usages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sharpie.Bind.Attributes;
using Sharpie.Tooling;

namespace Sharpie
{
	/// <summary>
	/// Explains the hints of the [Verify] attributes that the binder emits.
	/// </summary>
	[Tool ("verify-docs", "Show what to check for each [Verify] attribute hint in a binding", 108, false, false)]
	sealed class VerifyDocsTool : BuiltinTool
	{
		/// <summary>
		/// PrintVerifyHint indexes this directly, so a hint without an entry throws
		/// KeyNotFoundException; Run passes every enum value.
		/// </summary>
		static readonly Dictionary<VerifyHint, string> descriptions = new Dictionary<VerifyHint, string> {
			[VerifyHint.MethodToProperty] = "An Objective-C method that takes no arguments and returns a value was bound as a C# property. Check that the method has no side effects and is cheap, as a property should be; otherwise bind it as a method.",
			[VerifyHint.StronglyTypedNSArray] = "An NSArray of unknown element type was bound as NSObject []. Consult the API documentation for the type of its elements and bind it as a strongly typed array (e.g. NSString []).",
			[VerifyHint.ConstantsInterfaceAssociation] = "Extern constants were gathered into a [Static] Constants interface, as there is no reliable way to tell which type they belong to. Move each [Field] to the interface of the type it belongs to.",
			[VerifyHint.PlatformInvoke] = "A C function was bound as a P/Invoke in the __Internal library. Check the library it lives in and its parameter and return types, which may need marshaling.",
		};

		protected override void Run ()
		{
			base.Run ();

			// BufferWidth is meaningless when output is redirected, so 80 columns are used then.
			var width = Console.IsOutputRedirected ? 80 : Console.BufferWidth;
			foreach (var hint in Enum.GetValues<VerifyHint> ()) {
				// Null usages print the heading without a count.
				PrintVerifyHint (hint, null, string.Empty, width);
				Console.WriteLine ();
			}
		}

		/// <summary>
		/// Prints the hint, how many declarations use it, and what to check, wrapped to width.
		/// </summary>
		public static void PrintVerifyHint (VerifyHint hint, IEnumerable<string> usages, string indent, int width)
		{
			// usages is enumerated once here to count it.
			var count = usages?.Count () ?? 0;
			if (count > 0)
				CrayonConsole.WriteLine ("{0}<darkgreen>[Verify ({1})]</darkgreen> found on {2} declaration{3}", indent, hint, count, count == 1 ? string.Empty : "s");
			else
				CrayonConsole.WriteLine ("{0}<darkgreen>[Verify ({1})]</darkgreen>", indent, hint);

			// The width leaves room for the indent and the four-space prefix. Example: width 80
			// with an empty indent wraps at 76.
			foreach (var line in StringCoda.WrappedLines (descriptions [hint], width - indent.Length - 4, width - indent.Length - 4))
				Console.WriteLine ("{0}    {1}", indent, line);
		}
	}
}
