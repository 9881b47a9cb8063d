/*
 * Describes one SDK folder from its SDKSettings.plist, linked to its platform and, through it, its
 * Xcode installation. The settings supply the identifier, version and architectures; frameworks
 * and clang flags are derived from these. SdkPlatform names a platform by its folder, and Arch
 * wraps an architecture name that converts to string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sharpie.Xcode {
	public class Sdk {
		/// <summary>
		/// The SupportedTargets entry for this platform; when it is missing, Architectures is empty
		/// and the triple parts below are empty.
		/// </summary>
		readonly Dictionary<string, object> target;

		public string Identifier { get; }
		public Version Version { get; }
		public SdkPlatform Platform { get; }
		public FilePath Location { get; }
		public IReadOnlyList<Arch> Architectures { get; }

		internal Sdk (SdkPlatform platform, FilePath location)
		{
			Platform = platform;
			Location = location.FullPath;
			var settings = PropertyList.ReadXml (Location.Combine ("SDKSettings.plist")) ?? new Dictionary<string, object> ();
			// Example: without CanonicalName, iPhoneOS17.0.sdk gives "iphoneos17.0".
			Identifier = settings.GetString ("CanonicalName") ?? Location.NameWithoutExtension.ToLowerInvariant ();
			// An unparseable or missing Version leaves null.
			Version.TryParse (settings.GetString ("Version"), out var version);
			Version = version;
			target = (settings.GetValueOrDefault ("SupportedTargets") as Dictionary<string, object>)?.GetValueOrDefault (Platform.Identifier) as Dictionary<string, object>;
			Architectures = (target?.GetValueOrDefault ("Archs") as List<object> ?? new List<object> ()).Select (id => new Arch ((string) id)).ToList ();
		}

		/// <summary>
		/// The first 64-bit architecture, else the first listed; null when none are listed.
		/// </summary>
		public Arch RecommendedArchitecture => Architectures.FirstOrDefault (arch => arch.WordSize == 64) ?? Architectures.FirstOrDefault ();

		public IEnumerable<Framework> Frameworks {
			get {
				var dir = Location.Combine ("System", "Library", "Frameworks");
				if (!dir.DirectoryExists)
					return Enumerable.Empty<Framework> ();
				// Sorted ordinally and materialized, but each read builds new Framework objects.
				return Directory.EnumerateDirectories (dir, "*.framework").OrderBy (d => d, StringComparer.Ordinal)
					.Select (d => new Framework (d, this)).ToList ();
			}
		}

		// "Foundation" or "Foundation.framework".
		public Framework GetFramework (string name)
		{
			// Only the folder's existence is checked, not its Headers.
			var dir = Location.Combine ("System", "Library", "Frameworks", name.EndsWith (".framework") ? name : name + ".framework");
			return dir.DirectoryExists ? new Framework (dir, this) : null;
		}

		// The sysroot and the Darwin target triple (e.g. arm64-apple-ios17.0-simulator), which is
		// what lets Clang accept -arch away from a Mac.
		public IEnumerable<string> GetCflags (string arch = null)
		{
			// The Arch converts to its identifier string; "arm64" is used when the SDK lists no
			// architectures.
			arch ??= RecommendedArchitecture ?? "arm64";
			var environment = target?.GetString ("LLVMTargetTripleEnvironment");
			// Example: arm64, vendor apple, sys ios, Version 17.0 and environment simulator give
			// arm64-apple-ios17.0-simulator; a null Version adds nothing after the sys part.
			var triple = $"{arch}-{target?.GetString ("LLVMTargetTripleVendor")}-{target?.GetString ("LLVMTargetTripleSys")}{Version}"
				+ (string.IsNullOrEmpty (environment) ? "" : "-" + environment);
			return new [] { "-isysroot", Location.FullPath, "-target", triple };
		}

		public override string ToString () => Identifier;
	}

	// A platform folder of an Xcode installation (MacOSX.platform is "macosx").
	public class SdkPlatform {
		public string Identifier { get; }
		public Application Application { get; }
		public FilePath Location { get; }

		internal SdkPlatform (Application application, FilePath location)
		{
			Application = application;
			Location = location.FullPath;
			// Example: iPhoneSimulator.platform gives "iphonesimulator".
			Identifier = Location.NameWithoutExtension.ToLowerInvariant ();
		}
	}

	public class Arch {
		public string Identifier { get; }

		/// <summary>
		/// arm64 and x86_64 end in 64; x86_64h and arm64e do not, so they are listed by name;
		/// anything else, such as armv7, is 32.
		/// </summary>
		public int WordSize => Identifier.EndsWith ("64") || Identifier == "x86_64h" || Identifier == "arm64e" ? 64 : 32;

		public Arch (string identifier)
		{
			Identifier = identifier;
		}

		/// <summary>
		/// A null Arch converts to a null string.
		/// </summary>
		public static implicit operator string (Arch arch) => arch?.Identifier;

		public override string ToString () => Identifier;
	}
}
