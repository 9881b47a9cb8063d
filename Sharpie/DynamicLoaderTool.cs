using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clang;
using Clang.Ast;
using Sharpie.Tooling;

namespace Sharpie
{
	/// <summary>
	/// A tool to generate wrappers for APIs where the method entry points
	/// are loaded at runtime with the dlopen and dlsym APIs.
	/// </summary>
	[Tool ("dlgen", "Generate wrappers for APIs used via dlsym ", 4000, false, true)]
	public sealed partial class DynamicLoaderTool : ParseTool
	{
		readonly List<ExportSymbol> symbols = new List<ExportSymbol> ();

		/// <summary>
		/// Class <c>DynamicLoaderToolOptionSection</c> contains properties with
		/// command-line options parsed via attributes.
		/// </summary>
		public class DynamicLoaderToolOptionSection : OptionSection
		{
			/// <summary>
			/// <c>ExportDefine</c> instructs the tool to place a <c>#define</c>
			/// in the <c>.h</c> generated with this name, that allows exporting
			/// symbols with external linkage with "C" linkage from C++ code,
			/// e.g. a line like: <c>#define EXTERN_C extern "C"</c>
			/// </summary>
			[Option ("export-define", "EXTERN_C",
				"Name of the #define for exporting symbols (e.g. #define EXTERN_C extern \"C\")")]
			public string ExportDefine { get; set; } = "EXTERN_C";

			/// <summary>
			/// <c>LoadSymbolsFunctionName</c> is an optional field that names
			/// the exported function to which the dlopen handle is passed to
			/// load symbols.
			/// </summary>
			[Option ("load-symbols-name", "NAME",
				"Name of the function to which a dlopen handle should be passed to load symbols (defaults to 'load_symbols')")]
			public string LoadSymbolsFunctionName { get; set; }

			/// <summary>
			/// <c>SymbolListOutputFile</c> is an option for the path of a file
			/// to write a list of exported symbol names.
			/// </summary>
			[Option ("symbol-list-output", "FILE",
				"File name to write the list of symbols, suitable for passing to strip -s")]
			public FilePath SymbolListOutputFile { get; set; }

			/// <inheritdoc cref="OptionSection" />
			public DynamicLoaderToolOptionSection () : base ("Dynamic Loader Generator Options")
			{
			}
		}

		/// <summary>
		/// <c>Options</c> provides access to the <c>DynamicLoaderToolOptionSection</c>
		/// where the command line options have been parsed onto its properties.
		/// </summary>
		public DynamicLoaderToolOptionSection Options { get; } = new DynamicLoaderToolOptionSection ();

		/// <inheritdoc />
		protected override bool ProcessPositionalArgument (string arg)
		{
			if (File.Exists (arg))
				return base.ProcessPositionalArgument (arg);

			// It's not an existing header input file, add it to the list of call
			// to export from the library
			arg = arg.Trim ();
			var symbol = new ExportSymbol {
				Name = arg.Trim ('?'),
			};
			symbol.IsOptional = symbol.Name != arg;
			symbols.Add (symbol);

			return true;
		}

		/// <inheritdoc />
		protected override bool LoadTranslationUnit => true;

		/// <inheritdoc />
		protected override bool WritePCH => false;

		/// <inheritdoc />
		protected override void HandleTranslationUnit (TranslationUnitDecl tu)
		{
			if (ParseOptions.OutputFile.IsNull)
				throw new ExitException ("an output file name must be specified");

			var collector = new DeclCollector (this);
			tu.Accept (collector);

			using (var writer = new StreamWriter (ParseOptions.OutputFile.ChangeExtension (".h"))) {
				GenerateHeader (writer, collector.CollectedSystemIncludes, collector.CollectedDecls);
			}

			using (var writer = new StreamWriter (ParseOptions.OutputFile)) {
				GenerateImplementation (writer, collector.CollectedDecls);
			}

			if (!Options.SymbolListOutputFile.IsNull) {
				using (var writer = new StreamWriter (Options.SymbolListOutputFile)) {
					foreach (var name in symbols.Where (s => s.Located).Select (s => s.Name))
						writer.WriteLine ("_{0}", name);
				}
			}

			foreach (var name in symbols.Where (s => !s.Located).Select (s => s.Name))
				Console.Error.WriteLine ("symbol not found: {0}", name);
		}

		void GenerateHeader (TextWriter writer, HashSet<string> collectedSystemIncludes, List<NamedDecl> collectedDecls)
		{
			writer.WriteLine ("// GENERATED CODE - DO NOT EDIT");
			writer.WriteLine ();
			writer.WriteLine ("#pragma once");
			writer.WriteLine ();
			if (collectedSystemIncludes.Count > 0) {
				foreach (string include in collectedSystemIncludes.OrderBy (i => i)) {
					var p = include.IndexOf ("include/");
					if (p > 0)
						writer.WriteLine ("#include <{0}>", include.Substring (p + 8));
					else
						writer.WriteLine ("#include <{0}>", include);
				}
				writer.WriteLine ();
			}
			writer.WriteLine ("#if defined({0})", Options.ExportDefine);
			writer.WriteLine ("#error \"{0} is already defined\"", Options.ExportDefine);
			writer.WriteLine ("#endif");
			writer.WriteLine ();
			writer.WriteLine ("#if defined(__cplusplus)");
			writer.WriteLine ("#define {0} extern \"C\"", Options.ExportDefine);
			writer.WriteLine ("#else");
			writer.WriteLine ("#define {0}", Options.ExportDefine);
			writer.WriteLine ("#endif");
			writer.WriteLine ();
			foreach (var decl in collectedDecls) {
				if (decl is FunctionDecl)
					continue;
				var code = GenerateCode (decl);
				if (!String.IsNullOrEmpty (code)) {
					writer.WriteLine (code);
					writer.WriteLine ();
				}
			}
			foreach (var function in collectedDecls.OfType<FunctionDecl> ()) {
				writer.WriteLine ("{0} {1};", Options.ExportDefine, NativeCodeGenerator.FunctionDeclSignatureToString (function, true));
				writer.WriteLine ();
			}
		}

		static string GenerateCode (Decl decl)
		{
			var writer = new StringWriter ();
			decl.Accept (new NativeCodeGenerator (writer));
			return writer.ToString ().Trim ();
		}

		class ExportSymbol
		{
			public bool IsOptional;
			public string Name;
			public bool Located;
		}

		class DeclCollector : AstVisitor
		{
			readonly DynamicLoaderTool tool;

			public HashSet<string> CollectedSystemIncludes { get; } = new HashSet<string> ();

			public List<NamedDecl> CollectedDecls { get; } = new List<NamedDecl> ();

			public DeclCollector (DynamicLoaderTool tool)
			{
				this.tool = tool;
			}

			void Collect (NamedDecl decl)
			{
				var isSystem = decl.AstContext.SourceManager.IsInSystemHeader (decl.SourceLocation);

				if (isSystem && decl.TryGetPresumedLoc (out var loc))
					CollectedSystemIncludes.Add (loc.FileName);

				if (decl == null || CollectedDecls.Contains (decl) || isSystem)
					return;

				CrayonConsole.WriteLine ("<darkblue>collect</darkblue> {0} <darkyellow>({1})</darkyellow>", decl.Name, decl.Kind);

				CollectedDecls.Add (decl);
			}

			/// <inheritdoc />
			public override void VisitFunctionDecl (FunctionDecl decl, VisitKind visitKind)
			{
				if (!decl.TryGetPresumedLoc (out var loc) || !tool.ParseOptions.SourceFiles.Contains (loc.FileName))
					return;

				if (visitKind != VisitKind.Enter || !decl.IsExternC)
					return;

				if (tool.symbols.Count > 0) {
					var symbol = tool.symbols.Find (s => s.Name == decl.Name);
					if (symbol == null)
						return;

					symbol.Located = true;
				}

				// Collect the Type's associated with this function

				decl.ReturnQualType.Type.Accept (this);
				foreach (var param in decl.Parameters)
					param.QualType.Type.Accept (this);

				Collect (decl);
			}

			/// <inheritdoc />
			public override void VisitParenType (ParenType type)
			{
				type.InnerQualType.Accept (this);
			}

			/// <inheritdoc />
			public override void VisitElaboratedType (ElaboratedType type)
			{
				type.NamedQualType.Accept (this);
			}

			/// <inheritdoc />
			public override void VisitPointerType (PointerType type)
			{
				type.PointeeQualType.Accept (this);
			}

			/// <inheritdoc />
			public override void VisitTypedefType (TypedefType type)
			{
				type.Decl.UnderlyingQualType.Accept (this);
				Collect (type.Decl);
			}

			/// <inheritdoc />
			public override void VisitTagType (TagType type)
			{
				if (type.Decl.TagKind == TagDeclKind.Enum)
					Collect (type.Decl);
			}

			/// <inheritdoc />
			public override void VisitFunctionType (FunctionType type)
			{
				type.ReturnQualType.Accept (this);
			}

			/// <inheritdoc />
			public override void VisitFunctionProtoType (FunctionProtoType type)
			{
				foreach (QualType pt in type.ParameterQualTypes)
					pt.Accept (this);
				base.VisitFunctionProtoType (type);
			}

		}

	}

}
