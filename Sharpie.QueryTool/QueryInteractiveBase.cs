/*
 * Holds the loaded translation unit statically so evaluated query code can reach its decls.
 */
using System.Collections.Generic;
using Clang.Ast;

namespace Sharpie.QueryTool
{
	public class QueryInteractiveBase
	{
		public static TranslationUnitDecl tu;
		public static IEnumerable<Decl> decls { get { return tu.Decls; } }
	}
}
