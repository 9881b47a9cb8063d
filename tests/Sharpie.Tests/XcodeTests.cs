/*
 * Tests SDK lookup, compiler flags, project reading, build-setting evaluation and a build, all
 * against a stub Xcode.app under the process root and a sample project in the xcode data folder.
 * The static constructor registers the stub application before any test runs, so every Application
 * lookup resolves against it. Project tests read the sample in place, and a HeaderVisitor passed
 * to the evaluator gathers the header files. The build test works on a temporary copy of the
 * sample and puts a stub bin folder at the front of PATH, so it runs the stub xcodebuild.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sharpie.Xcode;
using Sharpie.Xcode.Config;
using Sharpie.Xcode.Project;
using Sharpie.Xcode.Project.Build;
using Sharpie.Xcode.Project.Evaluation;
using Xunit;

namespace Sharpie.Tests {
	public class XcodeTests {
		static readonly string root = SharpieProcess.Root;
		static readonly string data = SharpieProcess.Data ("xcode");

		static XcodeTests ()
		{
			Application.Register (new Application (Path.Combine (root, "stubs", "Xcode.app")));
		}

		/// <summary>
		/// Collects the files of every headers build phase the evaluator visits, in visit order.
		/// </summary>
		class HeaderVisitor : PBXProjectEvaluationVisitor {
			public List<PBXBuildFile> Headers { get; } = new List<PBXBuildFile> ();

			public override void VisitHeadersBuildPhase (PBXHeadersBuildPhase buildPhase)
			{
				Headers.AddRange (buildPhase.Files);
			}
		}

		[Fact]
		public void SdksAreFoundByIdentifierAndByPlatform ()
		{
			var ids = Application.AllSdks.Select (sdk => sdk.Identifier).ToList ();
			Assert.Equal (new [] { "iphoneos17.0", "iphonesimulator17.0", "macosx14.0" }, ids);

			// A platform name and a full identifier both find the same SDK instance. The
			// newest-platform lookup accepts only a platform name, so "macosx14.0" returns null.
			var iphoneos = Application.GetFirstSdkInAnyApplication ("iphoneos");
			Assert.Same (iphoneos, Application.GetFirstSdkInAnyApplication ("iphoneos17.0"));
			Assert.Same (iphoneos, Application.GetSdkForTooling (iphoneos.Location));
			Assert.Equal ("macosx14.0", Application.GetNewestPlatformSdkInAnyApplication ("macosx").Identifier);
			Assert.Null (Application.GetFirstSdkInAnyApplication ("watchos"));
			Assert.Null (Application.GetNewestPlatformSdkInAnyApplication ("macosx14.0"));

			Assert.Equal (new [] { "Foundation", "UIKit" }, iphoneos.Frameworks.Select (f => f.Name));
			Assert.Null (Application.GetFirstSdkInAnyApplication ("macosx").GetFramework ("UIKit"));
			Assert.True (iphoneos.GetFramework ("UIKit").UmbrellaHeaderFile.FileExists);
		}

		[Fact]
		public void CflagsCarryTheSysrootAndTheDarwinTarget ()
		{
			var simulator = Application.GetFirstSdkInAnyApplication ("iphonesimulator");
			// Flags are the sysroot pair followed by a target triple built from the recommended
			// architecture, the platform and its version, with "-simulator" added for the
			// simulator SDK.
			Assert.Equal (new [] { "-isysroot", simulator.Location.FullPath, "-target", "arm64-apple-ios17.0-simulator" }, simulator.GetCflags ());

			var mac = Application.GetFirstSdkInAnyApplication ("macosx");
			Assert.Equal ("x86_64", (string) mac.RecommendedArchitecture);
			Assert.Equal ("x86_64-apple-macos14.0", mac.GetCflags ().Last ());
			// Passing an architecture replaces the recommended one in the triple.
			Assert.Equal ("arm64-apple-macos14.0", mac.GetCflags ("arm64").Last ());
		}

		[Fact]
		public void ProjectIsReadIntoTargetsConfigurationsAndHeaders ()
		{
			var project = new XcodeProject (Path.Combine (data, "Sample.xcodeproj"));
			var target = (PBXNativeTarget) project.GetTarget ("Sample");
			Assert.Null (project.GetTarget ("Other"));
			// The only target builds Sample.framework, so a default target is found only when
			// frameworks are allowed.
			Assert.Null (project.GetDefaultTarget (allowFramework: false));
			Assert.Same (target, project.GetDefaultTarget (allowFramework: true));
			Assert.Equal ("Release", target.GetDefaultConfiguration ().Name);
			Assert.Equal ("Debug", target.GetConfiguration ("Debug").Name);

			var visitor = new HeaderVisitor ();
			project.CreateEvaluator ().Evaluate (target, target.GetConfiguration ("Debug"), visitor);
			// Header paths resolve without a configuration, relative to the project's folder. The
			// product path at the end needs BUILT_PRODUCTS_DIR from a configuration.
			var headers = visitor.Headers.Select (h => (string) h.FileReference.GetAbsolutePath (null));
			Assert.Equal (new [] { "Sample.h", "SMPWidget.h" }.Select (h => Path.Combine (data, "Sample", h)), headers);

			var config = new XcodeConfiguration (new Dictionary<string, string> { ["BUILT_PRODUCTS_DIR"] = "/out" });
			Assert.Equal ("/out/Sample.framework", (string) target.ProductReference.GetAbsolutePath (config));
		}

		[Fact]
		public void BuildSettingsExpandAndInherit ()
		{
			var project = new XcodeProject (Path.Combine (data, "Sample.xcodeproj"));
			var target = project.GetTarget ("Sample");
			var defaults = new XcodeConfiguration (new Dictionary<string, string> {
				["SRCROOT"] = "/src dir", ["TARGET_NAME"] = "Sample", ["OTHER_CFLAGS"] = "'-DA B'",
			});
			var projectLevel = new XcodeConfiguration (project.Project.GetConfiguration ("Debug").BuildSettings, defaults);
			// Settings are looked up in a chain: target Debug, then project Debug, then the
			// defaults dictionary.
			var config = new XcodeConfiguration (target.GetConfiguration ("Debug").BuildSettings, projectLevel);

			// Values come back as lists of words with the quotes removed. The quoted "'-DA B'" in
			// the defaults gives the single word "-DA B". A SRCROOT that holds a space stays whole
			// inside each search path.
			Assert.Equal (new [] { "-DSAMPLE", "-DSAMPLE_DEBUG=1" }, config.Evaluate ("OTHER_CFLAGS"));
			Assert.Equal (new [] { "/src dir/third party", "/src dir/include" }, config.Evaluate ("HEADER_SEARCH_PATHS"));
			Assert.Equal ("Sample", config.EvaluateAsString ("PRODUCT_NAME"));
			Assert.Equal (new [] { "-DA B" }, defaults.Evaluate ("OTHER_CFLAGS"));
			// An unset key gives null as a string but an empty list as words.
			Assert.Null (config.EvaluateAsString ("UNSET"));
			Assert.Empty (config.Evaluate ("UNSET"));
		}

		[Fact]
		public void BuildRunsXcodebuildAndReadsItsSettings ()
		{
			// A fresh temporary copy keeps build output out of the data folder; the finally block
			// deletes it.
			var dir = Path.Combine (Path.GetTempPath (), "sharpie-xcode-" + Guid.NewGuid ().ToString ("N"));
			foreach (var file in Directory.GetFiles (data, "*", SearchOption.AllDirectories)) {
				var copy = Path.Combine (dir, Path.GetRelativePath (data, file));
				Directory.CreateDirectory (Path.GetDirectoryName (copy));
				File.Copy (file, copy);
			}
			var bin = Path.Combine (root, "stubs", "bin");
			// The prefix check stops bin being added twice across runs. The PATH change is not
			// undone and lasts for the rest of the process.
			if (!Environment.GetEnvironmentVariable ("PATH").StartsWith (bin))
				Environment.SetEnvironmentVariable ("PATH", bin + ":" + Environment.GetEnvironmentVariable ("PATH"));
			try {
				var project = new XcodeProject (Path.Combine (dir, "Sample.xcodeproj"));
				var target = (PBXNativeTarget) project.GetTarget ("Sample");
				var config = XcodeBuildTool.Build (project.Project, target, target.GetConfiguration ("Debug"), null);

				// The returned configuration holds the settings read from the build, placed under
				// the copy's build/Debug-iphoneos folder.
				Assert.Equal (Path.Combine (dir, "build", "Debug-iphoneos"), config.EvaluateAsString ("BUILT_PRODUCTS_DIR"));
				var framework = Framework.Load (target.ProductReference.GetAbsolutePath (config));
				Assert.Equal ("iphoneos17.0", framework.Sdk.Identifier);
				Assert.True (framework.UmbrellaHeaderFile.FileExists);
			} finally {
				Directory.Delete (dir, true);
			}
		}
	}
}
