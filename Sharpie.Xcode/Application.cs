/*
 * Finds Xcode installations and lists the SDKs under their Contents/Developer/Platforms folders. A
 * path is normalized to the .app folder, and Sdks is loaded once and then cached. Static members
 * keep one registry for the whole process. All returns the registered installations, or the
 * Default that `xcode-select -p` names when none are registered. The SDK lookups (by identifier,
 * platform or SDK directory) search AllSdks in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Sharpie.Xcode {
	// An Xcode installation (the Xcode.app folder) and the SDKs of its platforms.
	public class Application {
		/// <summary>
		/// Only Register adds to this list, and it skips a second entry with the same Location;
		/// every static lookup reads it through All.
		/// </summary>
		static readonly List<Application> registered = new List<Application> ();
		/// <summary>
		/// Set on the first read of Default and never reset, so a later change of xcode-select is
		/// not seen.
		/// </summary>
		static Application defaultApplication;
		/// <summary>
		/// Null until Sdks is first read; LoadSdks then fills it once.
		/// </summary>
		List<Sdk> sdks;

		public FilePath Location { get; }

		// The path may name the .app folder or its Contents/Developer folder.
		public Application (string path) : this (path, true)
		{
		}

		/// <summary>
		/// check is false for Default and GetSdkForTooling, which may build an Application for a
		/// folder that lacks Contents/Developer; its Sdks are then empty.
		/// </summary>
		Application (FilePath path, bool check)
		{
			// Example: /Applications/Xcode.app/Contents/Developer (what xcode-select prints)
			// becomes /Applications/Xcode.app.
			if (path.Name == "Developer" && path.ParentDirectory.Name == "Contents")
				path = path.ParentDirectory.ParentDirectory;
			Location = path.FullPath;
			if (check && !Location.Combine ("Contents", "Developer").DirectoryExists)
				throw new ArgumentException ($"'{path}' is not an Xcode installation (no Contents/Developer)");
		}

		public Version Version {
			get {
				// version.plist is tried first and Info.plist second; the first
				// CFBundleShortVersionString found wins, and a missing plist yields null through
				// ?.
				var version = new [] { "version.plist", "Info.plist" }.Select (name => PropertyList.ReadXml (Location.Combine ("Contents", name))?
					.GetString ("CFBundleShortVersionString")).FirstOrDefault (v => v != null);
				// Version.TryParse needs at least two parts, so "15" becomes "15.0"; when no plist
				// has the key, null + ".0" is ".0", which fails to parse and gives null.
				return Version.TryParse (version?.Contains ('.') == true ? version : version + ".0", out var v) ? v : null;
			}
		}

		// Grouped by platform, newest first within a platform.
		public IEnumerable<Sdk> Sdks => sdks ??= LoadSdks ();

		List<Sdk> LoadSdks ()
		{
			// An installation without a Platforms folder has no SDKs rather than an error.
			var platforms = Location.Combine ("Contents", "Developer", "Platforms");
			if (!platforms.DirectoryExists)
				return new List<Sdk> ();
			// Only *.sdk folders that contain SDKSettings.plist count. Folders whose settings give
			// the same Identifier collapse to the first one enumerated. The result is sorted by
			// platform identifier (ordinal), then by Version descending, with a null Version last.
			return (from platformDir in Directory.EnumerateDirectories (platforms, "*.platform")
				let platform = new SdkPlatform (this, platformDir)
				let sdksDir = platform.Location.Combine ("Developer", "SDKs")
				where sdksDir.DirectoryExists
				from sdkDir in Directory.EnumerateDirectories (sdksDir, "*.sdk")
				where new FilePath (sdkDir).Combine ("SDKSettings.plist").FileExists
				select new Sdk (platform, sdkDir)
			).GroupBy (sdk => sdk.Identifier).Select (g => g.First ())
				.OrderBy (sdk => sdk.Platform.Identifier, StringComparer.Ordinal)
				.ThenByDescending (sdk => sdk.Version).ToList ();
		}

		public static void Register (Application xcode)
		{
			// A null argument and a Location already registered are both ignored.
			if (xcode != null && !registered.Any (app => app.Location == xcode.Location))
				registered.Add (xcode);
		}

		// The Xcode that `xcode-select -p` names; /Applications/Xcode.app when it cannot answer.
		public static Application Default {
			get {
				if (defaultApplication == null) {
					string developerDir = null;
					// If the process cannot start (Win32Exception) or fails (ProcessException),
					// developerDir stays null and the fixed path below is used.
					try {
						developerDir = ProcessRunner.Run ("xcode-select", new ProcessArguments { "-p" },
							(stdout, stderr) => stdout.ReadToEnd ().Trim (), redirectStandardError: false);
					} catch (Win32Exception) {
					} catch (ProcessException) {
					}
					// The path is not checked, so a machine without Xcode still gets an
					// Application whose Sdks are empty.
					defaultApplication = new Application (string.IsNullOrEmpty (developerDir) ? "/Applications/Xcode.app" : developerDir, false);
				}
				return defaultApplication;
			}
		}

		/// <summary>
		/// ToArray returns a snapshot, so a Register call during enumeration does not disturb it.
		/// </summary>
		public static IEnumerable<Application> All => registered.Count > 0 ? registered.ToArray () : new [] { Default };

		public static IEnumerable<Sdk> AllSdks => All.SelectMany (app => app.Sdks);

		// An exact SDK identifier (iphoneos17.0) or, failing that, a platform (iphoneos).
		public static Sdk GetFirstSdkInAnyApplication (string sdkId)
		{
			if (string.IsNullOrEmpty (sdkId))
				return null;
			// An exact identifier match in any installation comes first. Otherwise the first SDK
			// of that platform is used, which is the newest within the first installation that has
			// the platform. Example: "iphoneos" gives that installation's newest iphoneos SDK.
			return AllSdks.FirstOrDefault (sdk => string.Equals (sdk.Identifier, sdkId, StringComparison.OrdinalIgnoreCase))
				?? AllSdks.FirstOrDefault (sdk => string.Equals (sdk.Platform.Identifier, sdkId, StringComparison.OrdinalIgnoreCase));
		}

		public static Sdk GetNewestPlatformSdkInAnyApplication (string platformId)
		{
			// Unlike the platform fallback above, this compares versions across all installations.
			return AllSdks.Where (sdk => string.Equals (sdk.Platform.Identifier, platformId, StringComparison.OrdinalIgnoreCase))
				.OrderByDescending (sdk => sdk.Version).FirstOrDefault ();
		}

		// An SDKROOT value: an SDK directory, an SDK identifier or a platform identifier.
		public static Sdk GetSdkForTooling (string sdkId)
		{
			var path = new FilePath (sdkId);
			// The directory form must end in .sdk and exist; any other string is treated as an
			// identifier.
			if (path.Extension == ".sdk" && path.DirectoryExists) {
				var found = AllSdks.FirstOrDefault (sdk => sdk.Location == path.FullPath);
				if (found != null)
					return found;
				// An SDK lives at X.platform/Developer/SDKs/Y.sdk, so three levels up is the
				// platform folder. Two more levels up is Contents/Developer, which the constructor
				// turns into the .app folder.
				var platformDir = path.ParentDirectory.ParentDirectory.ParentDirectory;
				var app = new Application (platformDir.ParentDirectory.ParentDirectory, false);
				// An SDK outside any known installation is still returned, built directly from its
				// folder.
				return app.Sdks.FirstOrDefault (sdk => sdk.Location == path.FullPath) ?? new Sdk (new SdkPlatform (app, platformDir), path);
			}
			return GetFirstSdkInAnyApplication (sdkId) ?? GetNewestPlatformSdkInAnyApplication (sdkId);
		}
	}
}
