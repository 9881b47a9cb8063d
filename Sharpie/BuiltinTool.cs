/*
 * Base for built-in tools; Entry checks for updates only when EnableAutoUpdater is true.
 */
using Sharpie.Tooling;

namespace Sharpie
{
	public abstract class BuiltinTool : CommonTool
	{
		public virtual bool EnableAutoUpdater { get; } = false;

		protected BuiltinTool ()
		{

		}
	}
}
