/*
 * Gives tools deriving from it a Common Options section with verbose and help flags, and its Run
 * only calls WriteHelpIfRequested.
 */
namespace Sharpie.Tooling {
	public class CommonTool : Tool {
		public class CommonOptionSection : OptionSection {
			public CommonOptionSection ()
				: base ("Common Options")
			{
			}

			[Option ('v', "verbose", "Be verbose with output")]
			public bool Verbose { get; set; }

			[Option ('h', "help", "Show detailed help")]
			public bool ShowHelp { get; set; }
		}

		readonly CommonOptionSection commonOptions = new CommonOptionSection ();

		/// <summary>
		/// Virtual, so a subclass may return another section instead of the one built here.
		/// </summary>
		public virtual CommonOptionSection CommonOptions => commonOptions;

		/// <summary>
		/// Shows the help and exits when it was asked for.
		/// </summary>
		protected override void Run ()
		{
			WriteHelpIfRequested ();
		}
	}
}
