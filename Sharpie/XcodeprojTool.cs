/*
 * Hidden command that loads the Xcode project named by the first positional argument and writes
 * its parsed project-file representation to standard output.
 */
using System;
using Sharpie.Tooling;
using Sharpie.Xcode;
using Sharpie.Xcode.Project;

namespace Sharpie
{
	[Tool ("xcodeproj", "Dump an Xcode project file", HelpGroup = 4999, HideFromHelp = true)]
	sealed class XcodeprojTool : CommonTool {
		protected override void Run ()
		{
			var projectFileName = PositionalArguments.DequeueOrDefault ();

			var project = new XcodeProject (projectFileName);
			project.PBXProjectFile.DumpInternalRepresentation (Console.Out);
		}
	}
}
