using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sharpie.Xcode {
	/// <summary>
	/// An SDK read from its SDKSettings.plist (CanonicalName, Version, DefaultProperties and
	/// SupportedTargets, as Xcode writes them).
	/// </summary>
	public class Sdk {
		readonly Dictionary<string, object> settings;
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
			settings = PropertyList.ReadXml (Location.Combine ("SDKSettings.plist")) ?? new Dictionary<string, object> ();
			Identifier = settings.GetString ("CanonicalName") ?? Location.NameWithoutExtension.ToLowerInvariant ();
			Version.TryParse (settings.GetString ("Version"), out var version);
			Version = version;
			settings.TryGetValue ("SupportedTargets", out var targets);
			target = (targets as Dictionary<string, object>)?.GetValueOrDefault (Platform.Identifier) as Dictionary<string, object>;
			var archs = (target?.GetValueOrDefault ("Archs") as List<object>)?.Cast<string> ();
			archs ??= (settings.GetString ("DefaultProperties", "VALID_ARCHS") ?? "").Split (' ', StringSplitOptions.RemoveEmptyEntries);
			Architectures = archs.Select (id => new Arch (id)).ToList ();
		}

		/// <summary>
		/// The first 64-bit architecture the SDK supports.
		/// </summary>
		public Arch RecommendedArchitecture => Architectures.FirstOrDefault (arch => arch.WordSize == 64) ?? Architectures.FirstOrDefault ();

		public IEnumerable<Framework> Frameworks {
			get {
				var dir = Location.Combine ("System", "Library", "Frameworks");
				if (!dir.DirectoryExists)
					return Enumerable.Empty<Framework> ();
				return Directory.EnumerateDirectories (dir, "*.framework").OrderBy (d => d, StringComparer.Ordinal)
					.Select (d => new Framework (d, this)).ToList ();
			}
		}

		/// <summary>
		/// The named framework ("Foundation" or "Foundation.framework"), or null.
		/// </summary>
		public Framework GetFramework (string name)
		{
			var dir = Location.Combine ("System", "Library", "Frameworks", name.EndsWith (".framework") ? name : name + ".framework");
			return dir.DirectoryExists ? new Framework (dir, this) : null;
		}

		/// <summary>
		/// The sysroot and the platform's Darwin target triple (e.g. arm64-apple-ios17.0-simulator),
		/// which is what lets Clang accept -arch away from a Mac.
		/// </summary>
		public IEnumerable<string> GetCflags (string arch = null)
		{
			arch ??= RecommendedArchitecture ?? "arm64";
			var vendor = target?.GetString ("LLVMTargetTripleVendor") ?? "apple";
			var sys = target?.GetString ("LLVMTargetTripleSys") ?? (Platform.Identifier.StartsWith ("iphone") ? "ios" : Platform.Identifier);
			var environment = target?.GetString ("LLVMTargetTripleEnvironment") ?? (Platform.Identifier.EndsWith ("simulator") ? "simulator" : null);
			var triple = $"{arch}-{vendor}-{sys}{Version}" + (string.IsNullOrEmpty (environment) ? "" : "-" + environment);
			return new [] { "-isysroot", Location.FullPath, "-target", triple };
		}

		public override string ToString () => Identifier;
	}

	/// <summary>
	/// A platform folder of an Xcode installation (MacOSX.platform gives "macosx").
	/// </summary>
	public class SdkPlatform {
		public string Identifier { get; }
		public Application Application { get; }
		public FilePath Location { get; }

		internal SdkPlatform (Application application, FilePath location)
		{
			Application = application;
			Location = location.FullPath;
			Identifier = Location.NameWithoutExtension.ToLowerInvariant ();
		}

		public override string ToString () => Identifier;
	}

	/// <summary>
	/// A CPU architecture name as Clang's -arch takes it.
	/// </summary>
	public class Arch {
		public string Identifier { get; }

		public int WordSize => Identifier.EndsWith ("64") || Identifier == "x86_64h" || Identifier == "arm64e" ? 64 : 32;

		public Arch (string identifier)
		{
			Identifier = identifier;
		}

		public static implicit operator string (Arch arch) => arch?.Identifier;

		public override string ToString () => Identifier;
	}
}
