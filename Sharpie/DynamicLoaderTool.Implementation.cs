using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clang.Ast;

namespace Sharpie
{
	public sealed partial class DynamicLoaderTool
	{
		/// <summary>
		/// Writes the .c file: a pointer per function, loaded by name with dlsym in the
		/// load-symbols function, and an exported wrapper with the header's prototype that calls
		/// through it. Loading fails when a symbol that is not optional is missing.
		/// </summary>
		void GenerateImplementation (TextWriter writer, List<NamedDecl> decls)
		{
			var functions = decls.OfType<FunctionDecl> ().ToList ();
			var loadSymbols = Options.LoadSymbolsFunctionName ?? "load_symbols";

			writer.WriteLine ("// GENERATED CODE - DO NOT EDIT");
			writer.WriteLine ();
			writer.WriteLine ("#include <dlfcn.h>");
			writer.WriteLine ("#include \"{0}\"", ParseOptions.OutputFile.ChangeExtension (".h").Name);
			writer.WriteLine ();

			foreach (var function in functions)
				writer.WriteLine ("static __typeof__ ({0}) *{0}_ptr;", function.Name);
			writer.WriteLine ();

			writer.WriteLine ("{0} int {1} (void *handle)", Options.ExportDefine, loadSymbols);
			writer.WriteLine ("{");
			foreach (var function in functions) {
				writer.WriteLine ("\t{0}_ptr = (__typeof__ ({0}) *) dlsym (handle, \"{0}\");", function.Name);
				if (symbols.Find (s => s.Name == function.Name)?.IsOptional != true) {
					writer.WriteLine ("\tif (!{0}_ptr)", function.Name);
					writer.WriteLine ("\t\treturn -1;");
				}
			}
			writer.WriteLine ("\treturn 0;");
			writer.WriteLine ("}");

			foreach (var function in functions) {
				var arguments = string.Join (", ", function.Parameters.Select (p => p.Name));
				writer.WriteLine ();
				writer.WriteLine ("{0} {1}", Options.ExportDefine, NativeCodeGenerator.FunctionDeclSignatureToString (function, true));
				writer.WriteLine ("{");
				writer.WriteLine ("\t{0}{1}_ptr ({2});", function.ReturnQualType.ToString () == "void" ? string.Empty : "return ", function.Name, arguments);
				writer.WriteLine ("}");
			}
		}
	}
}
