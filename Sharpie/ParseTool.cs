/*
 * Implements the parse command. It gathers input headers and Clang arguments, then either reads a
 * single precompiled AST file or runs the Clang driver over the headers. The driver writes a PCH,
 * or hands the parsed translation unit to HandleTranslationUnit. Run chooses the input mode: an
 * .xcodeproj wins over a .podspec, which wins over -framework, and each loader fills the shared
 * ParseOptions lists (SourceFiles, ClangArguments, ScopeDirectories) and may set TargetSdk. After
 * loading, exclusions are applied, scope directories are allowed, and FixupClangArguments adds
 * -arch, an Objective-C language flag and -v where missing or requested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Clang;
using Clang.Ast;
using Newtonsoft.Json;
using Sharpie.CocoaPods;
using Sharpie.Tooling;
using Sharpie.Xcode;
using Sharpie.Xcode.Config;
using Sharpie.Xcode.Project;
using Sharpie.Xcode.Project.Build;
using Sharpie.Xcode.Project.Evaluation;
using Directory = System.IO.Directory;
using StringComparison = System.StringComparison;

namespace Sharpie {
	/// <summary>
	/// Registered under the name "parse"; the AST dump promised when no output path is given is
	/// what LoadTranslationUnit and HandleTranslationUnit carry out.
	/// </summary>
	[Tool (ToolAttributeName, "Parse header files (including PCH files) and produce a precompiled header file (PCH). If no output path is specified, dump the entire AST as generated native code.", 200, false, true)]
	public class ParseTool : CommonTool {
		public const string ToolAttributeName = "parse";

		static readonly string [] objcHints = {
			"#import <",
			"#import \"",
			"@interface ",
			"@protocol ",
			"@import ",
		};

		public ParseOptionSection ParseOptions { get; private set; }

		/// <summary>
		/// Set through the callback handed to ParseOptionSection when the -c option is seen; from
		/// then on ProcessArgument stops interpreting arguments.
		/// </summary>
		bool allForClang;

		/// <summary>
		/// Passed to Driver.Run in Run; it is used only on the header-parsing path, not when a .pch
		/// file is read.
		/// </summary>
		public Clang.Frontend.DiagnosticConsumer DiagnosticConsumer { get; set; }

		public ParseTool ()
		{
			// The lambda is the only route by which the option section can reach this tool's
			// allForClang flag.
			ParseOptions = new ParseOptionSection (() => allForClang = true);
		}

		#region Status Output
		protected override void WriteStatusMessage (ToolStatus status)
		{
			// Normal and Command messages are hidden unless they carry the CocoaPods status code,
			// so the podspec steps stay visible; warnings, errors, debug and every other kind go
			// to ForceWriteStatusMessage.
			switch (status.Kind) {
			case ToolStatusKind.Normal:
			case ToolStatusKind.Command:
				if (status.StatusCode == StatusCodes.CocoaPods)
					ForceWriteStatusMessage (status);
				break;
			default:
				ForceWriteStatusMessage (status);
				break;
			}
		}

		protected virtual void ForceWriteStatusMessage (ToolStatus status)
		{
			string color = null;

			switch (status.Kind) {
			case ToolStatusKind.Normal: color = "darkcyan"; break;
			case ToolStatusKind.Warning: color = "darkyellow"; break;
			case ToolStatusKind.Error: color = "darkred"; break;
			}

			// Only Normal, Warning and Error get a colour tag; other kinds such as Command or
			// ErrorDetail are written as plain text to standard error.
			if (color == null)
				Console.Error.WriteLine (status.Message);
			else
				CrayonConsole.Error.WriteLine ("<" + color + ">{0}</" + color + ">", status.Message);
		}
		#endregion Status Output

		protected override bool ProcessArgument ()
		{
			// Once -c has been seen, each call moves one raw argument from the queue into
			// ClangArguments and reports whether any remain, so flags like -I or -x reach Clang
			// without being matched against this tool's options.
			if (allForClang) {
				ParseOptions.ClangArguments.Add (UnprocessedArguments.Dequeue ());
				return UnprocessedArguments.Count > 0;
			} else {
				return base.ProcessArgument ();
			}
		}

		protected override bool ProcessPositionalArgument (string arg)
		{
			// Every non-option argument is a source; Run later picks .xcodeproj, .podspec and .pch
			// entries out of this same list.
			ParseOptions.SourceFiles.Add (arg);

			return true;
		}

		/// <summary>
		/// Gets a value indicating whether or not the translation unit should be loaded (parsed and evaluated).
		/// </summary>
		/// <value>true to have the translation unit loaded; otherwise, false.</value>
		protected virtual bool LoadTranslationUnit {
			// The AST is loaded and dumped only when no -o output path was given; with an output
			// path the driver just writes the PCH.
			get { return ParseOptions.OutputFile.IsNull; }
		}

		/// <summary>
		/// Gets a value indicating whether or not the compiled PCH file should be written.
		/// </summary>
		/// <value>true to have the compiled PCH file written; otherwise, false.</value>
		protected virtual bool WritePCH {
			// Run reads this to decide whether the driver gets OutputFile as its AST output path.
			get { return true; }
		}

		/// <summary>
		/// Handle a loaded translation unit (from a previous parse of header files, presumably).
		/// </summary>
		/// <param name="decl">The translation unit.</param>
		protected virtual void HandleTranslationUnit (TranslationUnitDecl decl)
		{
			// By default, dump the entire AST as generated native code
			decl.Accept (new NativeCodeGenerator (new ConsoleCrayonCodeWriter ()));
		}
		
		void UseModules ()
		{
			var moduleCacheDir = FilePath.GetTempPath ().Combine ("com.xamarin.ObjectiveSharpie", "ModuleCache");

			// Clang stores a lock file in the module cache dir. This lock file does get cleaned
			// up automatically when the process exits, but if the process crashes or is killed then
			// the module cache gets stuck with a lock file that is never handled. To work around this,
			// just wipe out the module cache if it exists so that we get a clean slate.
			// See http://clang.llvm.org/doxygen/ModuleManager_8cpp_source.html#l00715
			try {
				Directory.Delete (moduleCacheDir, true);
			} catch (DirectoryNotFoundException) {
				// No cache yet, this is fine
			}

			// Both flags are appended on every call, after the old cache has been deleted, so each
			// caller starts Clang with an empty module cache; LoadFrameworkOptions guards repeat
			// calls with anyModulemaps.
			ParseOptions.ClangArguments.Add ("-fmodules");
			ParseOptions.ClangArguments.Add ("-fmodules-cache-path=" + moduleCacheDir);
		}

		void LoadFrameworkOptions ()
		{
			// Example: -framework Foo, where only Foo.framework exists, resolves to Foo.framework;
			// if neither exists, the error names both paths.
			FilePath frameworkLocation = ParseOptions.Framework;

			// If it doesn't exist, maybe the application package (folder) was left off; try adding it
			if (!frameworkLocation.DirectoryExists)
				frameworkLocation += ".framework";

			Framework framework;

			if (!frameworkLocation.DirectoryExists) {
				string exitMessage = "framework '" + ParseOptions.Framework + "' is not a directory";

				if (frameworkLocation != ParseOptions.Framework)
					exitMessage += " (and neither is '" + frameworkLocation + "')";

				throw new ExitException (exitMessage);
			}

			try {
				framework = Framework.Load (frameworkLocation);

				// Only the bare name is kept, so passing MyLib.h as the umbrella sets "MyLib".
				if (!ParseOptions.FrameworkUmbrellaHeaderName.IsNull)
					framework.UmbrellaHeaderName = Path.GetFileNameWithoutExtension (ParseOptions.FrameworkUmbrellaHeaderName.Name);
			} catch (FrameworkException e) {
				throw new ExitException (e.Message);
			}

			// Checked after loading, so a bad framework path is reported first; the generated
			// includes file becomes the only source.
			if (ParseOptions.SourceFiles.Count > 0)
				throw new ExitException ("sources cannot be specified when the -framework option is used");

			LoadFrameworkOptions (new [] { framework });
		}

		void LoadFrameworkOptions (IEnumerable<Framework> frameworks)
		{
			// Writes a temporary header that pulls in each framework. A framework with a module
			// map is imported as a module (@import Foo;) and turns modules on once; any other is
			// imported by umbrella header, e.g. #import <Foo/Foo.h>.
			var anyModulemaps = false;
			var includesFile = CreateTemporaryFile (FilePath.GetTempPath ().Combine ("com.xamarin.ObjectiveSharpie"), "h");

			using (var includesWriter = new StreamWriter (includesFile)) {
				foreach (var framework in frameworks) {
					if (framework.ModuleMapFile.FileExists) {
						if (!anyModulemaps) {
							anyModulemaps = true;
							UseModules ();
						}

						includesWriter.WriteLine ("@import {0};", framework.Name);
					} else {
						includesWriter.WriteLine ("#import <{0}/{1}>", framework.Name, framework.UmbrellaHeaderFile.Name);
					}

					ParseOptions.ClangArguments.Add ("-F");
					// Each framework's search directory is passed with -F so the angle-bracket
					// imports resolve; a null full path falls back to the current directory.
					ParseOptions.ClangArguments.Add (framework.ClangSearchDirectory.FullPath ?? ".");

					// The framework folder becomes a scope directory, which Run later adds to
					// Blacklist.AllowedDirectories.
					ParseOptions.ScopeDirectories.Add (framework.Location);

					// When -sdk was not given, the first framework that reports an SDK supplies
					// TargetSdk; a framework with no SDK leaves it null for the next one.
					if (ParseOptions.TargetSdk == null)
						ParseOptions.TargetSdk = framework.Sdk;
				}

				// Only the path is stored; Clang reads the file later, after the writer has been
				// disposed.
				ParseOptions.SourceFiles.Add (includesFile.FileName);
			}
		}

		void LoadXcodeProjectOptions (FilePath xcodeprojFile)
		{
			// Picks a target and configuration, builds them with xcodebuild and evaluates the
			// project to collect headers or framework products. It then copies the project's
			// header search paths and flags into ParseOptions.
			if (ParseOptions.SourceFiles.Count > 0)
				throw new ExitException ("extra sources cannot be specified when parsing an Xcode project");

			var project = new XcodeProject (xcodeprojFile);
			var evaluator = project.CreateEvaluator ();

			PBXTarget target;
			// An explicit --xcodeproj-target must exist; without one, the project's default target
			// is used, framework targets included.
			if (!string.IsNullOrEmpty (ParseOptions.XcodeprojTarget)) {
				target = project.GetTarget (ParseOptions.XcodeprojTarget);
				if (target == null)
					throw new ExitException ("{0} does not have a '{1}' target", xcodeprojFile, ParseOptions.XcodeprojTarget);
			} else {
				target = project.GetDefaultTarget (allowFramework: true);
			}

			if (target == null)
				throw new ExitException ("{0} does not contain any targets", xcodeprojFile);

			XCBuildConfiguration configuration;
			if (!string.IsNullOrEmpty (ParseOptions.XcodeprojConfig)) {
				configuration = target.GetConfiguration (ParseOptions.XcodeprojConfig);
				if (configuration == null)
					throw new ExitException ("{0} target '{1}' does not have a '{2}' configuration", xcodeprojFile, target.Name, ParseOptions.XcodeprojConfig);
			} else {
				configuration = target.GetDefaultConfiguration ();
			}

			if (configuration == null)
				throw new ExitException ("{0} target '{1}' does not have any configurations", xcodeprojFile, target.Name);

			XcodeConfiguration xcconfig;
			try {
				// The build runs before evaluation because its configuration values resolve
				// product and header paths; a failed xcodebuild prints its exit code and ends the
				// run with code 1.
				xcconfig = XcodeBuildTool.Build (project.Project, target, configuration, ParseOptions.TargetSdk);
			} catch (ProcessException e) {
				CrayonConsole.Error.WriteLine ("<darkred>error: xcodebuild did not run successfully (exit code: {0})</darkred>", e.ExitCode);
				throw new ExitException (1, false);
			}

			// --xcodeproj-build-only stops here, and Run also returns before parsing.
			if (ParseOptions.XcodeprojBuildOnly)
				return;

			// The visitor needs the built configuration to resolve the absolute paths of framework
			// products.
			var projectVisitor = new SharpieXcodeProjectVisitor (xcconfig);
			evaluator.Evaluate (target, configuration, projectVisitor);

			if (CommonOptions.Verbose) {
				Console.Error.WriteLine ("Xcode Target Configuration:");

				// A single value prints on the key's line, several values print on separate
				// indented lines, and a key with none prints just "KEY = ".
				foreach (var configItem in xcconfig) {
					Console.Error.Write ("    {0} = ", configItem.Key);
					if (configItem.Values.Count == 0)
						Console.Error.WriteLine ();
					else if (configItem.Values.Count == 1)
						Console.Error.WriteLine (configItem.Values [0]);
					else {
						Console.Error.WriteLine ();
						foreach (var configValue in configItem.Values)
							Console.Error.WriteLine ("        {0}", configValue);
					}
				}
			}

			// Framework products take over: their headers come through the generated includes
			// file, and this target's header phase, search paths and flags are not used.
			if (projectVisitor.Frameworks.Count > 0) {
				LoadFrameworkOptions (projectVisitor.Frameworks);
				return;
			}

			// Each header path is resolved against the build settings, then combined with the
			// project's folder.
			ParseOptions.SourceFiles.AddRange (from header in projectVisitor.Headers
				select xcodeprojFile.ParentDirectory.Combine (header.FileReference.GetAbsolutePath (xcconfig)));

			// Exclusions run before the empty check, so excluding every header gives the "does not
			// have any headers" error; they also clear ExcludePaths, so the later call in Run
			// removes nothing.
			ProcessExclusions ();

			if (CommonOptions.Verbose) {
				Console.WriteLine ("Header Files:");

				foreach (var header in ParseOptions.SourceFiles)
					Console.WriteLine ("    {0}", header);
			}

			if (ParseOptions.SourceFiles.Count == 0)
				throw new ExitException ("{0} target '{1}' does not have any headers to parse", xcodeprojFile, target.Name);

			// SDKROOT from the build settings replaces any SDK chosen with -sdk.
			var sdkRoot = xcconfig.EvaluateAsString ("SDKROOT");
			if (sdkRoot != null)
				ParseOptions.TargetSdk = Application.GetSdkForTooling (sdkRoot);

			foreach (var path in xcconfig.Evaluate ("HEADER_SEARCH_PATHS")) {
				// Relative paths are relative to the project's folder, as in Xcode.
				var relativePath = xcodeprojFile.ParentDirectory.Combine (path);

				ParseOptions.ClangArguments.Add ("-I");
				ParseOptions.ClangArguments.Add (relativePath.FullPath);
			}

			// Only the exact value YES enables modules.
			if (xcconfig.EvaluateAsString ("CLANG_ENABLE_MODULES") == "YES")
				UseModules ();

			// Project compiler flags are appended after the -I pairs, so they follow them on the
			// Clang command line.
			ParseOptions.ClangArguments.AddRange (xcconfig.Evaluate ("OTHER_CFLAGS"));
			ParseOptions.ClangArguments.AddRange (xcconfig.Evaluate ("WARNING_CFLAGS"));

			ParseOptions.ScopeDirectories.Add (xcodeprojFile.ParentDirectory);
		}

		void LoadPodspecOptions (FilePath podspecFile)
		{
			// Preconditions: the pod tool must be found, no other sources may be given, and -sdk
			// is required because the podspec is evaluated for that SDK's platform.
			if (Pod.Version == null)
				throw new ExitException ("CocoaPods is not installed ('pod'); install it from https://cocoapods.org");

			if (ParseOptions.SourceFiles.Count > 0)
				throw new ExitException ("sources cannot be specified when parsing CocoaPods .podspec files");

			if (ParseOptions.TargetSdk == null)
				throw new ExitException ("a target SDK (-sdk) must be specified when using CocoaPods");

			// Pushed with the CocoaPods status code so that WriteStatusMessage shows it, even
			// though it is a Normal status.
			PushStatus (ToolStatusKind.Normal, StatusCodes.CocoaPods, "Evaluating CocoaPod {0}...", podspecFile);

			var podspec = Podspec.FromFile (podspecFile);

			if (podspec == null)
				throw new ExitException ("unable to parse podspec: {0}", podspecFile);

			var userPlatform = ParseOptions.TargetSdk.ToCocoaPodsPlatform ();
			// A podspec listing no platforms passes this check; otherwise the entry whose name
			// matches the target SDK's platform must be valid.
			if (!podspec.Platforms.FirstOrDefault (p => p.Name == userPlatform.Name).IsValid && podspec.Platforms.Count > 0)
				throw new ExitException ("podspec does not support the desired target SDK: {0} ({1})", ParseOptions.TargetSdk.Identifier, podspecFile);

			podspec = podspec.Evaluate (ParseOptions.TargetSdk.ToCocoaPodsPlatform ());

			PopStatus ();

			// Any failure in the prepare_command step, whatever its exception type, becomes an
			// exit carrying its message.
			try {
				if (podspec.PrepareCommand != null) {
					PushStatus (ToolStatusKind.Normal, StatusCodes.CocoaPods, "Preparing CocoaPod for use (`prepare_command` script)...");

					Pod.Prepare (podspec, default (FilePath));
					PopStatus ();
				}
			} catch (Exception e) {
				throw new ExitException (e.Message);
			}

			// Public headers become the sources, include search paths become -I pairs, and
			// compiler flags are appended as given.
			ParseOptions.SourceFiles.AddRange (podspec.PublicHeaderFiles);

			foreach (var path in podspec.IncludeSearchPaths) {
				ParseOptions.ClangArguments.Add ("-I");
				ParseOptions.ClangArguments.Add (path);
			}

			ParseOptions.ClangArguments.AddRange (podspec.CompilerFlags);

			ParseOptions.ScopeDirectories.Add (podspecFile.ParentDirectory);
		}

		void ProcessExclusions ()
		{
			// Removes sources equal to an exclude path, or, when the exclude does not name an
			// existing file, sources matching it as a glob; an existing file is therefore excluded
			// only by exact path.
			foreach (var exclude in ParseOptions.ExcludePaths) {
				var excludeRegex = Glob.GetRegex (exclude);
				ParseOptions.SourceFiles.RemoveAll (path => {
					if (exclude == path || (!exclude.FileExists && excludeRegex.IsMatch (path))) {
						Console.WriteLine ("Ignoring {0}", path);
						return true;
					}
					return false;
				});
			}
			// Cleared so that a second call removes nothing more.
			ParseOptions.ExcludePaths.Clear ();
		}

		protected override void Run ()
		{
			base.Run ();

			// Only the first .xcodeproj and the first .podspec or .podspec.json are taken out; any
			// further ones stay in the list as ordinary sources.
			var xcodeproj = ParseOptions.SourceFiles.RemoveFirst (@file => @file.Extension == ".xcodeproj");
			var podspec = ParseOptions.SourceFiles.RemoveFirst (@file => @file.Extension == ".podspec" || @file.Name.EndsWith (".podspec.json", StringComparison.Ordinal));

			if (!xcodeproj.IsNull) {
				// With both present, the podspec is put back as a source, so
				// LoadXcodeProjectOptions stops with its extra-sources error.
				if (!podspec.IsNull)
					ParseOptions.SourceFiles.Add (podspec);

				LoadXcodeProjectOptions (xcodeproj);
			} else if (!podspec.IsNull) {
				LoadPodspecOptions (podspec);
			} else if (!ParseOptions.Framework.IsNull) {
				// -framework applies only when neither a project nor a podspec was given.
				LoadFrameworkOptions ();
			} else if (!ParseOptions.FrameworkUmbrellaHeaderName.IsNull) {
				// --fx-umbrella without -framework is an error only on this path; with a project
				// or podspec it is ignored.
				throw new ExitException ("-fx-umbrella requires the -framework option as well");
			}

			ProcessExclusions ();

			// Build-only mode ends after the Xcode build, before the empty-sources check.
			if (ParseOptions.XcodeprojBuildOnly)
				return;

			if (ParseOptions.SourceFiles.Count == 0)
				throw new ExitException ("no sources specified");

			// Scope directories that do not exist are skipped without a message.
			foreach (var directory in ParseOptions.ScopeDirectories) {
				if (directory.DirectoryExists)
					Blacklist.AllowedDirectories.Add (directory.FullPath);
			}

			// .pch inputs are read directly instead of parsed; exactly one is allowed, and no
			// Clang arguments may be given with it.
			var astFiles = (from file in ParseOptions.SourceFiles where file.Extension == ".pch" select file).ToList ();
			if (astFiles.Count > 0) {
				if (ParseOptions.ClangArguments.Count > 0)
					throw new ExitException ("clang arguments are not valid when AST files are input sources");
				if (astFiles.Count > 1)
					throw new ExitException ("multiple AST files are not supported");

				var astFile = astFiles.First ();
				var reader = new AstReader ();

				// The handler is attached unconditionally here, unlike the driver path, where
				// LoadTranslationUnit decides.
				reader.TranslationUnitParsed += HandleTranslationUnit;

				if (!reader.Load (astFile))
					throw new ExitException ("unable to read AST file: {0}", astFile);
			} else {
				// Must run before commonArgs is built, because it inserts -arch, -xobjective-c and
				// -v into ClangArguments.
				FixupClangArguments ();

				if (ParseOptions.TargetSdk != null) {
					if (CommonOptions.Verbose) {
						Application xcode = ParseOptions.TargetSdk.Platform.Application;

						LogStatus (ToolStatusKind.Debug, "Using Xcode SDK: {0} from Xcode {1} @ {2}", ParseOptions.TargetSdk.Identifier, xcode.Version, xcode.Location);
					}
				}

				// Fixed driver flags come first, then user and loader arguments, then the SDK's
				// cflags for the chosen Arch.
				var driverArgs = new [] { "-c", "-fno-spell-checking", "-Xclang", "-detailed-preprocessing-record" };

				var commonArgs = driverArgs.Concat (ParseOptions.ClangArguments).ToList ();

				FilePath xcodeRoot = null;

				if (ParseOptions.TargetSdk != null) {
					xcodeRoot = ParseOptions.TargetSdk.Platform.Application.Location;
					commonArgs.AddRange (ParseOptions.TargetSdk.GetCflags (ParseOptions.Arch));
				}

				if (xcodeRoot == null)
					xcodeRoot = Application.Default.Location;

				// When WritePCH is false, the driver gets no AST output path.
				var driver = new Driver {
					ToolName = "sharpie-parse",
					AstOutputPath = WritePCH ? ParseOptions.OutputFile.FullPath : null,
					GenerateTopLevelWrapperHeader = ParseOptions.GenerateTopLevelWrapperHeader,
				};

				if (LoadTranslationUnit)
					driver.TranslationUnitParsed += HandleTranslationUnit;

				// Every missing file is listed under one error heading before the run exits with
				// code 1, rather than stopping at the first.
				int nonexistantHeaderFileCount = 0;

				foreach (var file in ParseOptions.SourceFiles) {
					if (!file.FileExists) {
						// The post-increment reads zero only for the first missing file, so the
						// heading is pushed once.
						if (nonexistantHeaderFileCount++ == 0)
							PushStatus (ToolStatusKind.Error, "one or more files cannot be found:");

						LogStatus (ToolStatusKind.ErrorDetail, "  {0}", file);
					}
				}

				if (nonexistantHeaderFileCount > 0) {
					PopStatus ();

					throw new ExitException (1, false);
				}

				PushStatus (ToolStatusKind.Normal, "Parsing {0} header files...", ParseOptions.SourceFiles.Count);

				var files = ParseOptions.SourceFiles.Select (p => p.FullPath).ToArray ();

				// A dry run prints the file paths, then the arguments, and exits with code 1
				// without calling the driver.
				if (ParseOptions.DryRun) {
					Console.WriteLine ("Dry Run! Not passing the following arguments to Clang:");

					foreach (var arg in files.Concat (commonArgs))
						Console.WriteLine ("    {0}", arg);

					throw new ExitException (1, false);
				}

				// A nonzero driver result becomes the tool's exit code.
				var retval = driver.Run (files, commonArgs.ToArray (), DiagnosticConsumer);
				if (retval != 0)
					throw new ExitException (retval, "Clang failed to parse input and exited with code {0}", retval);
			}
		}

		bool IsValidLanguageName (string languageName)
		{
			// Language names accepted after -x; a name outside this set, such as swift, does not
			// count as choosing a language, so DetectObjectiveC still runs.
			switch (languageName) {
			case "c":
			case "cl":
			case "cuda":
			case "c++":
			case "objective-c":
			case "objective-c++":
			case "cpp-output":
			case "assembler-with-cpp":
			case "c++-cpp-output":
			case "cuda-cpp-output":
			case "objective-c-cpp-output":
			case "objc-cpp-output":
			case "objective-c++-cpp-output":
			case "objc++-cpp-output":
			case "c-header":
			case "cl-header":
			case "objective-c-header":
			case "c++-header":
			case "objective-c++-header":
			case "ast":
			case "pcm":
			case "ir":
				return true;
			default:
				return false;
			}
		}

		void FixupClangArguments ()
		{
			// One pass records whether an architecture or triple was given, and whether a language
			// was chosen by -ObjC, "-x NAME" or "-xNAME".
			bool archArg = false, langArg = false;
			for (int i = 0; i < ParseOptions.ClangArguments.Count; i++) {
				var arg = ParseOptions.ClangArguments[i];

				// Source https://github.com/llvm-mirror/clang/blob/master/lib/Driver/Tools.cpp
				// Had to include "-arch va_list" detection manually since we're just directly shelling to Clang
				switch (arg) {
				case "-arch":
				case "--arch":
				case "-triple":
				case "--triple":
					archArg = true;
					break;
				case "-ObjC":
					langArg = true; // Ah, some Clang logic for ya, -ObjC $some_language_you_sure_you_want?
					break;
				default:
					// Example: ["-x", "objective-c"] sets langArg at index 0 by looking ahead;
					// "-xc++" sets it because Substring(2) is "c++"; a trailing lone "-x" sets
					// nothing.
					langArg |= (arg == "-x" && (i < (ParseOptions.ClangArguments.Count - 1)) && IsValidLanguageName(ParseOptions.ClangArguments[i + 1]))
						|| (arg.StartsWith("-x", StringComparison.Ordinal) && IsValidLanguageName(arg.Substring(2)));
					break;
				}
			}

			// The two inserts at index 0 leave "-arch" first and the architecture after it. With
			// Force32BitArch, the SDK's first 32-bit architecture replaces the recommended one.
			if (ParseOptions.TargetSdk != null && !archArg) {
				// Default to recommended architecture unless 32-bit is forced
				ParseOptions.ClangArguments.Insert (0, ParseOptions.Force32BitArch
					? ParseOptions.TargetSdk.Architectures.FirstOrDefault (arch => arch.WordSize == 32)
					: ParseOptions.TargetSdk.RecommendedArchitecture);
				ParseOptions.ClangArguments.Insert (0, "-arch");
			}

			// Without an explicit language, the headers are scanned for Objective-C.
			if (!langArg)
				DetectObjectiveC ();

			if (CommonOptions.Verbose) {
				// Inserted after the -arch pair, so -v ends up first; the logged list is quoted as
				// one command line.
				ParseOptions.ClangArguments.Insert (0, "-v");

				LogStatus (ToolStatusKind.Debug, "Passing the following user-specified options to Clang: {0}", string.Join (" ", ParseOptions.ClangArguments.Select (ProcessArguments.Quote)));
			}
		}

		void DetectObjectiveC ()
		{
			// Reads each existing source line by line; the first hint found on a line adds
			// -xobjective-c once, and "@import " also adds -fmodules once, without a cache path.
			// Scanning stops only when both have been found, so plain C inputs are read to the
			// end.
			var isObjc = false;
			var isModules = false;

			foreach (var headerFile in ParseOptions.SourceFiles) {
				if (!headerFile.FileExists)
					continue;

				using (var reader = new StreamReader (headerFile)) {
					string line;
					while ((line = reader.ReadLine ()) != null) {
						foreach (var hint in objcHints) {
							if (line.Contains (hint)) {
								isObjc = true;

								if (!ParseOptions.ClangArguments.Contains ("-xobjective-c"))
									ParseOptions.ClangArguments.Add ("-xobjective-c");

								if (hint == "@import ") {
									isModules = true;

									if (!ParseOptions.ClangArguments.Contains ("-fmodules"))
										ParseOptions.ClangArguments.Add ("-fmodules");
								}

								break;
							}
						}

						if (isModules && isObjc)
							return;
					}
				}
			}
		}

		/// <summary>
		/// SourceFiles, ClangArguments and ScopeDirectories have private setters, so the command
		/// line and the loaders in ParseTool all fill the same list instances.
		/// </summary>
		public sealed class ParseOptionSection : OptionSection {
			[Option ('o', "output", "FILE", "File path to write the parsed abstract syntax tree")]
			public FilePath OutputFile { get; set; }

			[Option ('x', "xcode", "XCODE_ROOT", "Search only for SDKs within this specified Xcode paths. May be specified multiple times, but must be specified before the -sdk option.")]
			public void SetTargetXcode (Application xcode)
			{
				// Registers the Xcode with Application so that later SDK lookups, such as in
				// SetTargetSdk, can find it.
				Application.Register (xcode);
			}

			[Option ('s', "sdk", "SDK", "Target SDK (run sharpie xcode -sdks for a list of available SDKs)")]
			void SetTargetSdk (string sdkIdentifier)
			{
				// Tries the first SDK with this identifier in any Xcode, then the newest platform
				// SDK for it; if both fail, the run exits.
				TargetSdk = Application.GetFirstSdkInAnyApplication (sdkIdentifier);

				if (TargetSdk == null)
					TargetSdk = Application.GetNewestPlatformSdkInAnyApplication (sdkIdentifier);

				if (TargetSdk == null)
					throw new ExitException ("invalid SDK '{0}'", sdkIdentifier);
			}
			public Sdk TargetSdk { get; set; }

			[Option ("xcodeproj-target", "TARGET", "Parse/bind only TARGET in the specified .xcodeproj")]
			public string XcodeprojTarget { get; set; }

			[Option ("xcodeproj-config", "CONFIG", "Parse/bind using CONFIG build configuration for the specified .xcodeproj")]
			public string XcodeprojConfig { get; set; }

			[Option ("xcodeproj-build-only", "Don't actually parse/bind after building an Xcode project")]
			public bool XcodeprojBuildOnly { get; set; }

			[Option ('f', "framework", "FRAMEWORK", "Parse/bind an entire framework. Implies the '-scope' and '-c -F' options, and no input sources/headers can be specified. If the framework provides an 'Info.plist' with SDK information (DTSDKName), the '-sdk' option will be implied as well (if not manually specified).")]
			public FilePath Framework { get; set; }

			[Option ("fx-umbrella", "HEADER", "The file name of the 'umbrella' header file. In a properly defined framework, the umbrella header has the same name as the framework (e.g. FrameworkName.h is the umbrella for FrameworkName.framework). A full path is not required as the path will be determined based on the framework path.")]
			public FilePath FrameworkUmbrellaHeaderName { get; set; }

			[Option ("dry-run", "Do not actually parse/bind any input.")]
			public bool DryRun { get; set; }

			/// <summary>
			/// Has no option attribute; only code sets it, and FixupClangArguments reads it when
			/// choosing a default architecture.
			/// </summary>
			public bool Force32BitArch { get; set; }

			/// <summary>
			/// Passed to Sdk.GetCflags in Run; no option here sets it.
			/// </summary>
			public string Arch { get; set; }

			public List<FilePath> SourceFiles {
				get;
				private set;
			} = new List<FilePath>();

			public List<string> ClangArguments {
				get;
				private set;
			} = new List<string>();

			[Option ("scope", "DIR", "Restrict following #include and #import directives declared in header files to within the specified DIR directory")]
			public List<FilePath> ScopeDirectories {
				get;
				private set;
			} = new List<FilePath>();

			[Option ("exclude", "FILE", "Exclude file from input sources")]
			public List<FilePath> ExcludePaths {
				get;
				set;
			} = new List<FilePath>();

			/// <summary>
			/// True by default and passed to the driver unchanged.
			/// </summary>
			public bool GenerateTopLevelWrapperHeader {
				get;
				set;
			} = true;

			/// <summary>
			/// The -c option is declared on this field; the stored callback sets ParseTool's
			/// allForClang flag.
			/// </summary>
			[Option ('c', "clang", "All arguments after this argument are not processed by Objective Sharpie and are proxied directly to Clang")]
			readonly Action allForClangHandler;

			internal ParseOptionSection (Action allForClangHandler)
				: base ("Parse Options")
			{
				// A null callback would leave -c unable to switch modes, so it is rejected.
				if (allForClangHandler == null)
					throw new ArgumentNullException ("allForClangHandler");

				this.allForClangHandler = allForClangHandler;
			}
		}

		/// <summary>
		/// Collects what project evaluation visits: framework products of native targets and the
		/// distinct header build files.
		/// </summary>
		class SharpieXcodeProjectVisitor : PBXProjectEvaluationVisitor {
			readonly XcodeConfiguration xcconfig;

			public List<PBXBuildFile> Headers {
				get;
				private set;
			} = new List<PBXBuildFile>();

			public List<Framework> Frameworks {
				get;
				private set;
			} = new List<Framework>();

			public SharpieXcodeProjectVisitor (XcodeConfiguration xcconfig)
			{
				if (xcconfig == null)
					throw new ArgumentNullException ("xcconfig");

				this.xcconfig = xcconfig;
			}

			public override void VisitNativeTarget (PBXNativeTarget target)
			{
				// Only framework targets contribute a product, resolved with the built
				// configuration; the base visit still runs for every target.
				if (target.ProductType == "com.apple.product-type.framework") {
					var productPath = target.ProductReference.GetAbsolutePath (xcconfig);
					Frameworks.Add (Framework.Load (productPath));
				}

				base.VisitNativeTarget (target);
			}

			public override void VisitHeadersBuildPhase (PBXHeadersBuildPhase buildPhase)
			{
				// Each build file is added once, even if several phases list it; this override
				// does not call the base method.
				foreach (var file in buildPhase.Files) {
					if (!Headers.Contains (file))
						Headers.Add (file);
				}
			}
		}

		/// <summary>
		/// WriteStatusMessage checks for this code to let Normal and Command statuses from podspec
		/// loading through.
		/// </summary>
		static class StatusCodes 
		{
			public const int CocoaPods = 1;
		}
	}
}
