using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Sharpie.Xcode {
	/// <summary>
	/// An Xcode installation (the Xcode.app folder) and the SDKs of its platforms.
	/// </summary>
	public class Application {
		static readonly List<Application> registered = new List<Application> ();
		static Application defaultApplication;
		List<Sdk> sdks;

		public FilePath Location { get; }

		/// <summary>
		/// The path may name the .app folder or its Contents/Developer folder.
		/// </summary>
		public Application (string path) : this (path, true)
		{
		}

		Application (FilePath path, bool check)
		{
			if (path.Name == "Developer" && path.ParentDirectory.Name == "Contents")
				path = path.ParentDirectory.ParentDirectory;
			Location = path.FullPath;
			if (check && !DeveloperDirectory.DirectoryExists)
				throw new ArgumentException ($"'{path}' is not an Xcode installation (no Contents/Developer)");
		}

		public FilePath DeveloperDirectory => Location.Combine ("Contents", "Developer");

		public Version Version {
			get {
				var version = PropertyList.ReadXml (Location.Combine ("Contents", "version.plist"))?.GetString ("CFBundleShortVersionString")
					?? PropertyList.ReadXml (Location.Combine ("Contents", "Info.plist"))?.GetString ("CFBundleShortVersionString");
				return Version.TryParse (version?.Contains ('.') == true ? version : version + ".0", out var v) ? v : null;
			}
		}

		/// <summary>
		/// The SDKs of every platform, grouped by platform, newest first within a platform.
		/// </summary>
		public IEnumerable<Sdk> Sdks => sdks ??= LoadSdks ();

		List<Sdk> LoadSdks ()
		{
			var platforms = DeveloperDirectory.Combine ("Platforms");
			if (!platforms.DirectoryExists)
				return new List<Sdk> ();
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

		public override string ToString () => Location;

		public static void Register (Application xcode)
		{
			if (xcode != null && !registered.Any (app => app.Location == xcode.Location))
				registered.Add (xcode);
		}

		/// <summary>
		/// The Xcode that <c>xcode-select -p</c> names, as on a Mac; /Applications/Xcode.app when
		/// xcode-select cannot answer.
		/// </summary>
		public static Application Default {
			get {
				if (defaultApplication == null) {
					string developerDir = null;
					try {
						developerDir = ProcessRunner.Run ("xcode-select", new ProcessArguments { "-p" },
							(stdout, stderr) => stdout.ReadToEnd ().Trim (), redirectStandardError: false);
					} catch (Win32Exception) {
					} catch (ProcessException) {
					}
					defaultApplication = new Application (string.IsNullOrEmpty (developerDir) ? "/Applications/Xcode.app" : developerDir, false);
				}
				return defaultApplication;
			}
		}

		/// <summary>
		/// The registered installations, or the default one when none is registered.
		/// </summary>
		public static IEnumerable<Application> All => registered.Count > 0 ? registered.ToArray () : new [] { Default };

		public static IEnumerable<Sdk> AllSdks => All.SelectMany (app => app.Sdks);

		/// <summary>
		/// An exact SDK identifier (iphoneos17.0) or, failing that, a platform identifier
		/// (iphoneos): the first such SDK in the first installation that has one.
		/// </summary>
		public static Sdk GetFirstSdkInAnyApplication (string sdkId)
		{
			if (string.IsNullOrEmpty (sdkId))
				return null;
			return AllSdks.FirstOrDefault (sdk => string.Equals (sdk.Identifier, sdkId, StringComparison.OrdinalIgnoreCase))
				?? AllSdks.FirstOrDefault (sdk => string.Equals (sdk.Platform.Identifier, sdkId, StringComparison.OrdinalIgnoreCase));
		}

		public static Sdk GetNewestPlatformSdkInAnyApplication (string platformId)
		{
			return AllSdks.Where (sdk => string.Equals (sdk.Platform.Identifier, platformId, StringComparison.OrdinalIgnoreCase))
				.OrderByDescending (sdk => sdk.Version).FirstOrDefault ();
		}

		/// <summary>
		/// Resolves an SDKROOT value: an SDK directory, an SDK identifier or a platform identifier.
		/// </summary>
		public static Sdk GetSdkForTooling (string sdkId)
		{
			var path = new FilePath (sdkId);
			if (path.Extension == ".sdk" && path.DirectoryExists) {
				var found = AllSdks.FirstOrDefault (sdk => sdk.Location == path.FullPath);
				if (found != null)
					return found;
				var platformDir = path.ParentDirectory.ParentDirectory.ParentDirectory;
				var app = new Application (platformDir.ParentDirectory.ParentDirectory, false);
				return app.Sdks.FirstOrDefault (sdk => sdk.Location == path.FullPath) ?? new Sdk (new SdkPlatform (app, platformDir), path);
			}
			return GetFirstSdkInAnyApplication (sdkId) ?? GetNewestPlatformSdkInAnyApplication (sdkId);
		}
	}
}
