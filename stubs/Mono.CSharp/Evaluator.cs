// Stand-in replacement of Mono's C# evaluator (Mono.CSharp, embedded in Sharpie as
// Sharpie.Mono.CSharp) for the query tool: only the members it calls, handing the work to
// Roslyn scripting (Microsoft.CodeAnalysis.CSharp.Scripting).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Scripting;

namespace Sharpie.Mono.CSharp {
	public class CompilerSettings {
		public bool Unsafe { get; set; }
	}

	public abstract class ReportPrinter {
		public abstract void Print (Diagnostic diagnostic);
	}

	public class ConsoleReportPrinter : ReportPrinter {
		public override void Print (Diagnostic diagnostic)
		{
			Console.Error.WriteLine (diagnostic.ToString ());
		}
	}

	public class CompilerContext {
		public CompilerSettings Settings { get; }
		public ReportPrinter Report { get; }

		public CompilerContext (CompilerSettings settings, ReportPrinter printer)
		{
			Settings = settings;
			Report = printer;
		}
	}

	/// <summary>
	/// Evaluates C# statements and expressions. The public statics of InteractiveBaseClass are
	/// in scope by their bare names, and every using directive run before applies.
	/// </summary>
	public class Evaluator {
		readonly CompilerContext context;
		readonly List<Assembly> references = new List<Assembly> { typeof (object).Assembly, typeof (Enumerable).Assembly };
		readonly List<string> usings = new List<string> ();

		public Type InteractiveBaseClass { get; set; }

		public Evaluator (CompilerContext ctx)
		{
			context = ctx;
		}

		public void ReferenceAssembly (Assembly a)
		{
			references.Add (a);
		}

		/// <summary>
		/// Runs a statement or a using directive; false when it does not compile.
		/// </summary>
		public bool Run (string statement)
		{
			if (statement.TrimStart ().StartsWith ("using ", StringComparison.Ordinal) && !statement.Contains ('(')) {
				usings.Add (statement.Trim ());
				return true;
			}
			return Evaluate (statement, out _, out _) == null;
		}

		/// <summary>
		/// Evaluates input; resultSet tells whether it ended in an expression that gave a value.
		/// Returns null when the input was complete, else the input itself.
		/// </summary>
		public string Evaluate (string input, out object result, out bool resultSet)
		{
			result = null;
			resultSet = false;

			var prologue = string.Join ("\n", usings);
			if (InteractiveBaseClass != null)
				prologue += "\nusing static " + InteractiveBaseClass.FullName.Replace ('+', '.') + ";";

			var options = ScriptOptions.Default
				.WithReferences (references.Concat (InteractiveBaseClass == null ? new Assembly [0] : new [] { InteractiveBaseClass.Assembly }).Distinct ())
				.WithAllowUnsafe (context.Settings.Unsafe);
			var code = prologue + "\n" + input;

			var tree = SyntaxFactory.ParseSyntaxTree (code, CSharpParseOptions.Default.WithKind (SourceCodeKind.Script));
			var last = tree.GetCompilationUnitRoot ().Members.LastOrDefault () as GlobalStatementSyntax;
			var endsInExpression = last?.Statement is ExpressionStatementSyntax expression && expression.SemicolonToken.IsMissing;

			try {
				var value = CSharpScript.EvaluateAsync (code, options).Result;
				if (endsInExpression) {
					result = value;
					resultSet = true;
				}
				return null;
			} catch (AggregateException e) when (e.InnerException is CompilationErrorException) {
				foreach (var diagnostic in ((CompilationErrorException)e.InnerException).Diagnostics)
					context.Report.Print (diagnostic);
				return input;
			} catch (CompilationErrorException e) {
				foreach (var diagnostic in e.Diagnostics)
					context.Report.Print (diagnostic);
				return input;
			}
		}
	}
}
