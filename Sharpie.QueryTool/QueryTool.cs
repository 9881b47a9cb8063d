/*
 * Loads a precompiled header's translation unit and prints its declarations, or the value of a C#
 * expression evaluated against them. Run reads the PCH path and optional code. In the parser's
 * TranslationUnitParsed callback it installs DeclFilter when any query option is set, stores the
 * unit in QueryInteractiveBase for evaluated code, and hands the unit or the result to Render.
 * Render prints strings and plain values, walks sequences, and prints AST nodes as native code or,
 * with -b, as C# bindings.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Clang;
using Clang.Ast;
using Sharpie.Bind;
using Sharpie.Tooling;
using Sharpie.Writing;
using ICSharpCode.NRefactory.CSharp;
using Sharpie.Mono.CSharp;

namespace Sharpie.QueryTool
{
	[Tool("query", "Lookup native API information via C#/LINQ", 500, false, true)]
	public class QueryTool : CommonTool
	{
		class QueryToolOptionSection : OptionSection
		{
			[Option('b', "bind", "Bind Clang AST decls as C# instead of C/ObjC")]
			public bool Bind { get; set; }
			[Option('m', "module", "MODULE", "Filter to show only decls in some module")]
			public string ModuleFilter { get; set; }
			[Option("filename", "FILENAME", "Filter to show only decls with a matching file name")]
			public FilePath FileName { get; set; }
			[Option('i', "introduced-in", "VERSION", "Filter to show only decls introduced in some platform version")]
			public string IntroducedInFilter { get; set; }
			[Option('d', "deprecated-in", "VERSION", "Filter to show only decls deprecated in some platform version")]
			public string DeprecatedInFilter { get; set; }
			[Option('n', "named", "NAME", "Filter on decl names matching NAME (exact match)")]
			public string NameFilter { get; set; }
			[Option('r', "regex-named", "NAME_REGEX", "Filter on decl names via a regular expression matching NAME_REGEX")]
			public string RegexNameFilter { get; set; }
			[Option('q', "qualified-names", "Match qualified names instead of decl names (affects the -n and -r options above). A qualified name would be 'ObjCInterfaceDecl::selector:forSomething' instead of just 'ObjCInterfaceDecl' or ':selector:forSomething'.")]
			public bool MatchQualifiedNames { get; set; }
			[Option('f', "definitions-only", "Filter on definition decls (e.g. skip forward-declared decls like @class)")]
			public bool DefinitionsOnly { get; set; }

			public bool HasNameFilter
			{
				get { return !String.IsNullOrEmpty(NameFilter) || !String.IsNullOrEmpty(RegexNameFilter); }
			}

			public bool HasFilters
			{
				get {
					// Run attaches DeclFilter only when this is true, so with no options every
					// decl is kept.
					return DefinitionsOnly ||
						!String.IsNullOrEmpty(ModuleFilter) ||
						!String.IsNullOrEmpty(IntroducedInFilter) ||
						!String.IsNullOrEmpty(DeprecatedInFilter) ||
					 	HasNameFilter ||
					 	!FileName.IsNull;
				}
			}

			public QueryToolOptionSection() : base("Query Options") { }
		}

		QueryToolOptionSection Options { get; } = new QueryToolOptionSection();

		protected override void Run()
		{
			base.Run();

			var pch = PositionalArguments.DequeueOrDefault();
			var code = PositionalArguments.DequeueOrDefault();

			// A missing or nonexistent PCH path stops the tool, while missing code just means the
			// whole unit is rendered.
			if (pch == null || !File.Exists(pch)) throw new ExitException("PCH file must be specified");

			if (!String.IsNullOrWhiteSpace(Options.RegexNameFilter))
			{
				// Compiled once for reuse on every decl; because it is set, MatchName uses the
				// regex and ignores any -n name.
				nameFilterRegex = new Regex(Options.RegexNameFilter);
			}

			var reader = new AstReader();
			reader.TranslationUnitParsed += tu => {
				if (Options.HasFilters)
				{
					tu.DeclFilter = DeclFilter;
				}

				// Evaluated code reaches the unit through this static field, because Evaluate
				// makes QueryInteractiveBase the evaluator's base class.
				QueryInteractiveBase.tu = tu;

				if (string.IsNullOrWhiteSpace(code))
				{
					Render(tu);
					return;
				}

				object result;
				if (Evaluate(code, out result))
				{
					Render(result);
				}
			};

			if (!reader.Load(pch))
				throw new ExitException("PCH file failed to load");

			// A load can succeed without the callback ever storing a unit, and that case is
			// reported separately here.
			if (QueryInteractiveBase.tu == null)
				throw new ExitException("PCH file does not contain a Translation Unit");
		}

		Regex nameFilterRegex;

		bool MatchName(string name)
		{
			// Unnamed decls and unnamed contexts never match.
			if (String.IsNullOrEmpty(name)) return false;

			if (nameFilterRegex == null)
			{
				// An exact, case-sensitive comparison: with -n Foo, only a name of exactly Foo
				// passes.
				return String.Equals(Options.NameFilter, name, StringComparison.Ordinal);
			}

			return nameFilterRegex.IsMatch(name);
		}

		bool MatchDeclOrParentNamed(Decl d)
		{
			var decl = d as NamedDecl;
			if (MatchName(decl?.NameForMatching(Options.MatchQualifiedNames)))
				return true;

			// Because the immediate container is also checked, -n Foo keeps Foo's members as well
			// as Foo.
			decl = d.DeclContext as NamedDecl;
			if (MatchName(decl?.NameForMatching(Options.MatchQualifiedNames)))
				return true;

			return false;
		}

		bool DeclFilter(Decl d)
		{
			bool include = true;

			/* For ObjCContainerDecls, we can additionally filter to
			 * include only the decl types with API definitions.
			 * For instance we would skip forward declared decls like
			 * @class declarations of Objective-C classes.
			 */
			var container = d as ObjCContainerDecl;
			// Each check is guarded by include, so the remaining checks are skipped once one
			// fails, and decls that are not containers pass this one.
			if (include && Options.DefinitionsOnly && container != null)
			{
				include &= container.IsDefinition();
			}

			if (include && !String.IsNullOrEmpty(Options.IntroducedInFilter))
			{
				include &= d.IntroducedIn(Options.IntroducedInFilter);
			}
			if (include && !String.IsNullOrEmpty(Options.DeprecatedInFilter))
			{
				include &= d.DeprecatedIn(Options.DeprecatedInFilter);
			}
			if (include && !String.IsNullOrEmpty(Options.ModuleFilter))
			{
				include &= d.InModule(Options.ModuleFilter);
			}
			if (include && Options.HasNameFilter)
			{
				include &= MatchDeclOrParentNamed(d);
			}
			if (include && !Options.FileName.IsNull)
			{
				PresumedLoc? loc;
				if (d.TryGetPresumedLoc(out loc))
				{
					// Only the file name part is compared, so a decl in /a/b/Foo.h matches
					// --filename Foo.h whatever its directory.
					include &= Path.GetFileName(loc?.FileName) == Options.FileName.Name;
				}
				else
				{
					// A decl with no presumed location can't be placed in any file, so it is
					// dropped.
					include = false;
				}
			}

			if (include)
				return true;

			/* If the decl itself is not included but it is a decl context
			 * (i.e. things like type declaration have child decls), then
			 * check that there is at least one child that also passes the filter.
			 */
			var ctx = d as IDeclContext;
			// A context that fails the checks is still kept if its Decls sequence yields any
			// element, while a failing leaf decl is dropped.
			return ctx != null && ctx.Decls.FirstOrDefault() != null;
		}

		/// <summary>
		/// Removes using directives and member-less type declarations from bound C# before it is
		/// printed.
		/// </summary>
		class CleanDumpVisitor : DepthFirstAstVisitor
		{
			public override void VisitUsingDeclaration(UsingDeclaration usingDeclaration)
			{
				usingDeclaration.Remove();
			}

			public override void VisitTypeDeclaration(TypeDeclaration typeDeclaration)
			{
				if (typeDeclaration.Members.Count == 0)
				{
					typeDeclaration.Remove();
				}
			}
		}

		void Render(object obj)
		{
			// Strings are tested first because they are also IEnumerable and would otherwise print
			// one character per line.
			if (obj is string)
				Console.WriteLine(obj);
			else if (obj is System.Collections.IEnumerable)
			{
				foreach (var x in (System.Collections.IEnumerable)obj)
					Render(x);
			}
			else if (obj is Node)
			{
				// Only decls can be bound, so other nodes, or any node without -b, print as native
				// source.
				if (obj is Clang.Ast.Decl && Options.Bind)
				{
					var bindingFrontend = new BindingFrontend();
					var doc = bindingFrontend.Bind((Clang.Ast.Decl)obj);
					doc.AcceptVisitor(new CleanDumpVisitor());
					bindingFrontend.Write(doc, Console.Out);
				}
				else
				{
					((Node)obj).Accept(new NativeCodeGenerator(new ConsoleCrayonCodeWriter()));
				}
			}
			else
				Console.WriteLine(obj);
		}

		static bool Evaluate(string code, out object result)
		{
			// A fresh evaluator is built for each call, with unsafe code allowed and errors
			// printed to the console.
			var inter = new Evaluator(new CompilerContext(new CompilerSettings() { Unsafe = true }, new ConsoleReportPrinter()));
			// With this base class, code can name tu and decls directly, e.g. decls.Count().
			inter.InteractiveBaseClass = typeof(QueryInteractiveBase);
			inter.ReferenceAssembly(typeof(TranslationUnitDecl).Assembly);
			inter.Run("using System;");
			inter.Run("using System.Linq;");
			inter.Run("using System.Collections.Generic;");
			inter.Run("using Clang.Ast;");

			bool result_set;
			inter.Evaluate(code, out result, out result_set);
			// False when the code yields no value, and Run then renders nothing.
			return result_set;
		}
	}
}
