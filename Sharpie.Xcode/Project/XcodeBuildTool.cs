/*
 * Turns a project, target, configuration and optional SDK into xcodebuild arguments, and the same
 * argument list serves both runs, the second with -showBuildSettings appended.
 */
using System;
using System.ComponentModel;
using Sharpie.Xcode.Config;

namespace Sharpie.Xcode.Project.Build {
	public static class XcodeBuildTool {
		// Builds the target with xcodebuild, then layers its -showBuildSettings answer over the
		// project's and the target's settings. A failing or missing xcodebuild throws ProcessException.
		public static XcodeConfiguration Build (PBXProject project, PBXTarget target, XCBuildConfiguration configuration, Sdk sdk)
		{
			var args = new ProcessArguments {
				"-project", project.ProjectFile.Location.ParentDirectory,
				"-target", target.Name,
				"-configuration", configuration.Name,
			};
			if (sdk != null) {
				args.Add ("-sdk");
				args.Add (sdk.Identifier);
			}

			var projectSettings = new XcodeConfiguration (project.GetConfiguration (configuration.Name)?.BuildSettings);
			var targetSettings = new XcodeConfiguration (configuration.BuildSettings, projectSettings);
			try {
				// The build run redirects neither stream, so its output goes straight to the
				// console; only the second run captures stdout, for parsing.
				ProcessRunner.Run ("xcodebuild", args, null, false, false);
				args.Add ("-showBuildSettings");
				return ProcessRunner.Run ("xcodebuild", args, (stdout, stderr) => XcodeConfiguration.Parse (stdout, targetSettings), true, false);
			} catch (Win32Exception) {
				Console.Error.WriteLine ("xcodebuild: command not found");
				// 127 is the exit code shells use when a command is not found.
				throw new ProcessException ("xcodebuild", 127);
			}
		}
	}
}
