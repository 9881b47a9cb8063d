/*
 * Implements the `pod` command and its init and bind subcommands. init first checks for CocoaPods
 * 1.0 or newer and maps the target SDK to a pod platform. It then sets up the spec repository,
 * resolves and validates the requested pods, writes a Podfile and runs pod install. bind builds
 * the generated Pods Xcode project through the parse tool and reads the platform back from the
 * Podfile to choose an SDK. It then binds each framework it finds and copies it into Binding. Both
 * subcommands get their paths from PodCommandTool, which reads -dir from the parent tool.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Sharpie.Tooling;
using Sharpie.Xcode;
using Sharpie.CocoaPods;

namespace Sharpie
{
	/// <summary>
	/// The nested classes below carry their own Tool attributes and implement the subcommands.
	/// </summary>
	[Tool ("pod", "Create a Xamarin C# binding to Objective-C CocoaPods", 104, true, false)]
	sealed class PodTool : ToolSubCommandRunnerTool<PodTool> {
		public override string UsageLine {
			get { return "pod [OPTIONS] COMMAND [COMMAND_OPTIONS]"; }
		}

		/// <summary>
		/// If -dir is not given, WorkingDirectory keeps its default value and InstallPod omits
		/// --project-directory.
		/// </summary>
		public PodToolOptions Options { get; } = new PodToolOptions ();

		public class PodToolOptions : OptionSection {
			public PodToolOptions ()
				: base ("Pod Options")
			{
			}

			[Option ('d', "dir", "DIR", "Use DIR as the CocoaPods binding directory, defaulting to the current directory")]
			public FilePath WorkingDirectory { get; set; }
		}

		class PodCommandTool : CommonTool {
			/// <summary>
			/// The new property hides the base one and gives a typed view of it; the cast assumes
			/// every PodCommandTool runs under a PodTool.
			/// </summary>
			public new PodTool ParentTool {
				get { return (PodTool) base.ParentTool; }
			}

			public FilePath WorkingDirectory {
				get { return ParentTool.Options.WorkingDirectory; }
			}

			public FilePath Podfile {
				get { return WorkingDirectory.Combine ("Podfile"); }
			}

			/// <summary>
			/// This is where pod install places the generated project; bind builds its integration
			/// target.
			/// </summary>
			public FilePath PodXcodeProject {
				get { return WorkingDirectory.Combine ("Pods", "Pods.xcodeproj"); }
			}

			/// <summary>
			/// Passes when a version is reported and does not start with "0.", so 1.x and later
			/// pass; a missing install or a 0.x version prints guidance and exits with code 1.
			/// </summary>
			protected void CheckForCocoaPods ()
			{
				if (Pod.Version != null && !Pod.Version.StartsWith ("0.", StringComparison.Ordinal))
					return;

				if (Pod.Version == null)
					CrayonConsole.WriteLine ("<darkred>error:</darkred> CocoaPods is not installed");
				else
					CrayonConsole.WriteLine ("<darkred>error:</darkred> CocoaPods is out of date (1.0 or newer is required)");

				CrayonConsole.WriteLine ();
				CrayonConsole.WriteLine ("<darkgreen>>></darkgreen> install it by running <darkcyan>sudo gem install cocoapods</darkcyan>");
				CrayonConsole.WriteLine ("<darkgreen>>></darkgreen> read more about CocoaPods at <darkcyan>https://cocoapods.org</darkcyan>");

				throw new ExitException (1, showUsageLine: false);
			}
		}

		[Tool ("init", "Initialize a new Xamarin C# CocoaPods binding project")]
		sealed class InitTool : PodCommandTool {
			public InitToolOptions Options { get; } = new InitToolOptions ();

			public override string UsageLine {
				get { return "pod init [INIT_OPTIONS] TARGET_SDK POD_SPEC_NAMES"; }
			}

			public class InitToolOptions : OptionSection {
				public InitToolOptions ()
					: base ("Init Options")
				{
				}

				[Option ('f', "force", "Initialize a new Podfile and run actions against it even if one already exists")]
				public bool Force { get; set; }
			}

			protected override void Run ()
			{
				// With no positional arguments only help is shown; with exactly one, an error and
				// an example are printed before the help.
				if (PositionalArguments.Count < 2) {
					if (PositionalArguments.Count > 0) {
						CrayonConsole.WriteLine ("<darkred>error:</darkred> you must specify a <darkgreen>target SDK</darkgreen> and at least one <darkmagenta>CocoaPod name</darkmagenta>");
						CrayonConsole.WriteLine ("       <darkyellow>example:</darkyellow> sharpie pod init <darkgreen>iphoneos</darkgreen> <darkmagenta>RNCryptor</darkmagenta>");
						Console.WriteLine ();
					}

					CommonOptions.ShowHelp = true;
					base.Run ();
					return;
				}

				CheckForCocoaPods ();

				// The first positional argument is the SDK; the rest stay queued as pod names for
				// Pod.Query.
				string sdkIdentifier = PositionalArguments.Dequeue ();
				var sdk = Application.GetSdkForTooling (sdkIdentifier);
				if (sdk == null)
					throw new ExitException ("invalid SDK identifier: {0}", sdkIdentifier);
				var platform = sdk.ToCocoaPodsPlatform ();

				// With -force, GeneratePodfile overwrites the existing file, because new
				// StreamWriter(path) truncates it.
				if (Podfile.FileExists && !Options.Force) {
					CrayonConsole.WriteLine ("<darkred>error: Podfile exists already: {0}</darkred>", Podfile);
					CrayonConsole.WriteLine ("       <darkyellow>hint:</darkyellow> <gray>use `<darkcyan>sharpie pod init <darkgreen>-force</darkgreen></darkcyan>` to overwrite it</gray>");
					throw new ExitException (1, showUsageLine: false);
				}

				CrayonConsole.WriteLine ("<darkgreen>**</darkgreen> Setting up CocoaPods master repo ...");
				CrayonConsole.WriteLine ("   <darkyellow>(this is **going to** take a while the first time)</darkyellow>");
				try {
					Pod.Setup ();
				} catch {
					CrayonConsole.WriteLine ("<darkred>error: Failed to run <darkcyan>pod setup</darkcyan></darkred>");
					throw new ExitException (1, showUsageLine: false);
				}

				CrayonConsole.WriteLine ("<darkgreen>**</darkgreen> Searching for requested CocoaPods ...");
				// Every failure is counted, so all problems are reported before a single exit.
				int invalidSpecs = 0;
				List<PodspecSelection> specSelections = null;
				try {
					specSelections = new List<PodspecSelection> (Pod.Query (PositionalArguments, update: false));
				} catch {
					CrayonConsole.WriteLine ("<darkred>error: Failed to run <darkcyan>pod list</darkcyan></darkred>");
					throw new ExitException (1, showUsageLine: false);
				}

				// FileNotFoundException means a podspec file is missing. Any other exception is
				// sorted by whether a pod matched but had bad subspec names; each bad name counts
				// as one error.
				foreach (var selection in specSelections) {
					try {
						selection.Validate (platform);
					} catch (FileNotFoundException ex) {
						invalidSpecs++;
						CrayonConsole.WriteLine ("<darkred>error: Failed to locate podspec file: {0}</darkred>", ex.FileName);
					} catch {
						// A found pod whose podspec fails to load, with no invalid subspecs,
						// counts as not found too.
						if (selection.MatchingIdentifier == null || selection.InvalidSubspecs.Count == 0) {
							invalidSpecs++;
							CrayonConsole.WriteLine ("<darkred>error: Could not find CocoaPod <darkcyan>{0}</darkcyan></darkred>", selection.RequestedName);
						} else {
							foreach (var subspecName in selection.InvalidSubspecs) {
								invalidSpecs++;
								CrayonConsole.WriteLine ("<darkred>error: subspec <darkcyan>{0}</darkcyan> does not exist for CocoaPod <darkcyan>{1}</darkcyan></darkred>", subspecName, selection.MatchingIdentifier.Name);
							}
						}
					}
				}
				if (invalidSpecs > 0) {
					CrayonConsole.WriteLine ("       <darkyellow>hint:</darkyellow> <gray>try grepping `<darkcyan>pod list</darkcyan>`?</gray>");
					throw new ExitException (1, showUsageLine: false);
				}

				CrayonConsole.WriteLine ("<darkgreen>**</darkgreen> Working directory: {0}", WorkingDirectory);

				// The Podfile must exist before pod install runs, since install reads it.
				GeneratePodfile (specSelections, platform);

				CrayonConsole.WriteLine ("<darkgreen>**</darkgreen>   - Installing CocoaPods ...");
				try {
					InstallPod ();
				} catch {
					CrayonConsole.WriteLine ("<darkred>error: could not install CocoaPod</darkred>");
					throw new ExitException (1, showUsageLine: false);
				}

				CrayonConsole.WriteLine ("<darkgreen>**</darkgreen> 🍻  <green>Success</green>! You can now use other `<darkgreen>sharpie pod</darkgreen>` commands.");
			}

			/// <summary>
			/// Writes the platform line, then install options that skip project integration, then
			/// one ObjectiveSharpieIntegration target using frameworks, then each selection's own
			/// entry. bind relies on the target name. Example: ios 9.0 gives platform :ios, '9.0'.
			/// </summary>
			void GeneratePodfile (IEnumerable<PodspecSelection> selections, Platform platform)
			{
				CrayonConsole.WriteLine ("<darkgreen>**</darkgreen>   - Writing Podfile ...");

				WorkingDirectory.CreateDirectory ();
				using (var writer = new StreamWriter (Podfile)) {
					writer.WriteLine ("platform {0}", platform.ToPodfileString ());
					writer.WriteLine ("install! 'cocoapods', :integrate_targets => false, :warn_for_unused_master_specs_repo => false");
					writer.WriteLine ("target 'ObjectiveSharpieIntegration' do");
					writer.WriteLine ("  use_frameworks!");
					writer.WriteLine ("end");

					foreach (var item in selections)
						item.WritePodfileEntry (writer);
				}
			}

			void InstallPod ()
			{
				var args = new ProcessArguments ();
				args.Add ("install");
				// Run already set up the repository through Pod.Setup, so install skips the
				// update.
				args.Add ("--no-repo-update");

				// Without -dir, pod works in the current directory.
				if (!WorkingDirectory.IsNull)
					args.Add ("--project-directory=" + WorkingDirectory);

				CrayonConsole.WriteLine ("<darkgreen>**</darkgreen>     <gray>(running `<darkcyan>pod {0}</darkcyan>`)</gray>", args);

				Pod.Run (args, null, false, false);
			}
		}

		/// <summary>
		/// Shared base for subcommands that pass work to other sharpie tools; it adds the
		/// -namespace and -xcodeproj-config options.
		/// </summary>
		abstract class ProxyPodCommandTool : PodCommandTool {
			public ToolOptions Options { get; } = new ToolOptions ();

			public class ToolOptions : OptionSection {
				public ToolOptions ()
					: base ("Pod Options")
				{
				}

				[Option ('n', "namespace", "NAMESPACE", "Namespace under which to generate the binding")]
				public string Namespace { get; set; }

				[Option ("xcodeproj-config", "CONFIG", "Parse/bind using CONFIG build configuration")]
				public string XcodeprojConfig { get; set; }
			}

			/// <summary>
			/// Two paths count as equal when their file names match, and the hash uses the file
			/// name too, so Distinct collapses same-named frameworks.
			/// </summary>
			class FileNameEqualityComparer : IEqualityComparer<FilePath> {
				public bool Equals (FilePath x, FilePath y)
				{
					return x.Name == y.Name;
				}

				public int GetHashCode (FilePath obj)
				{
					return obj.Name.GetHashCode ();
				}
			}

			/// <summary>
			/// Searches recursively for *.framework directories under WorkingDirectory/subPath and
			/// throws if that directory does not exist.
			/// </summary>
			protected IEnumerable<string> GetFrameworkDirectories (FilePath subPath)
			{
				return Directory.EnumerateDirectories (WorkingDirectory.Combine (subPath), "*.framework", SearchOption.AllDirectories);
			}

			/// <summary>
			/// Build output is listed first, so Distinct by file name keeps a framework built under
			/// build/CONFIG over a same-named one in Pods. The aggregate framework of the
			/// integration target is skipped. With no config given, the search covers all of
			/// build/.
			/// </summary>
			protected IEnumerable<FilePath> GetFrameworkDirectories ()
			{
				return (
					from d in GetFrameworkDirectories ("build/" + Options.XcodeprojConfig).Concat (GetFrameworkDirectories ("Pods"))
					let p = (FilePath) d
					where p.Name != "Pods_ObjectiveSharpieIntegration.framework"
					select p
				).Distinct (new FileNameEqualityComparer ());
			}

			/// <summary>
			/// Runs another sharpie tool and turns a nonzero exit into an ExitException with the
			/// same code.
			/// </summary>
			protected void Run (string toolName, params string [] args)
			{
				CheckForCocoaPods ();

				var exit = FrontendAction.Run (toolName, args);

				if (exit != 0)
					throw new ExitException (exit, showUsageLine: false);
			}
		}

		/// <summary>
		/// Takes no positional arguments; every setting comes from the Podfile, the Pods project
		/// and the options.
		/// </summary>
		[Tool ("bind", "Bind an existing Xamarin C# CocoaPods project", 1)]
		sealed class PodBindTool : ProxyPodCommandTool {
			public override string ToolName {
				get { return "pod bind"; }
			}

			protected override void Run ()
			{
				base.Run ();
				// Builds the integration target, with the Release configuration unless
				// -xcodeproj-config is given, so the frameworks exist before binding.
				Run ("parse", "-xcodeproj-build-only", "-xcodeproj-target", "Pods-ObjectiveSharpieIntegration", "-xcodeproj-config", Options.XcodeprojConfig ?? "Release", PodXcodeProject);

				var outputDirectory = WorkingDirectory.Combine ("Binding");
				var sdkIdentifier = "macosx";

				// Reads the Podfile as YAML and takes the first platform of the first target, e.g.
				// ios with 9.0 maps to iphoneos. Any failure exits with an error, including a
				// platform with no version or one with an unknown name.
				try {
					var podfile = Pod.PodfileToYaml (Podfile);
					var firstPlatform = podfile.TargetDefinitions.First ().Platform.First ();

					var platform = new Platform (firstPlatform.Key, Version.Parse (firstPlatform.Value));
					sdkIdentifier = platform.ToXcodeSdkName ();
				} catch {
					throw new ExitException ("unable to parse target SDK from platform in {0}", Podfile);
				}

				// Each framework gets its own bind run, with output in Binding and -p set to its
				// name plus an underscore; Foo.framework gives Foo_.
				foreach (var framework in GetFrameworkDirectories ()) {
					var args = new List<string> { "-o", outputDirectory, "-p", framework.NameWithoutExtension + "_", "-sdk", sdkIdentifier, "-framework", framework };

					if(!String.IsNullOrEmpty(Options.Namespace)) {
						args.Add ("-n");
						args.Add (Options.Namespace);
					}

					Run ("bind", args.ToArray ());

					// The framework is copied next to its generated binding files.
					CopyDirectory (framework, outputDirectory.Combine (framework.Name));
				}
			}

			/// <summary>
			/// Copies a directory recursively but recreates symbolic links as links, such as the
			/// Versions/Current links inside framework bundles. Files and links already at the
			/// destination are replaced.
			/// </summary>
			static void CopyDirectory (FilePath sourceDir, FilePath destDir)
			{
				var sourceDirInfo = new DirectoryInfo (sourceDir);
				if (!sourceDirInfo.Exists)
					throw new DirectoryNotFoundException (String.Format ("source directory does not exist: {0}", sourceDir));

				Directory.CreateDirectory (destDir);

				foreach (var item in sourceDirInfo.GetFileSystemInfos ()) {
					var destName = destDir.Combine (item.Name);

					// Checked before the FileInfo and DirectoryInfo cases, so a link to a
					// directory is recreated instead of followed and copied. ContentsPath keeps
					// the link's stored target, relative or absolute.
					if (item.Attributes.HasFlag (FileAttributes.ReparsePoint)) {
						var contentsPath = new Mono.Unix.UnixSymbolicLinkInfo (item.FullName).ContentsPath;

						var linkItem = new Mono.Unix.UnixSymbolicLinkInfo (destName);
						// The existing link is removed first, since creating a link where one
						// already exists fails.
						if (linkItem.Exists)
							linkItem.Delete ();
						linkItem.CreateSymbolicLinkTo (contentsPath);
					} else if (item is FileInfo) {
						((FileInfo) item).CopyTo (destName, true);
					} else if (item is DirectoryInfo) {
						CopyDirectory (item.FullName, destName);
					}
				}
			}
		}
	}
}
