/*
 * Gives typed views over the objects of a parsed project.pbxproj. Each object keeps its id and raw
 * property dictionary. Properties that hold object ids are resolved on each access through the
 * owning PBXProjectFile, with no caching. Create picks the subclass by isa. File elements get
 * their Parent from the loader and use it to resolve group-relative paths against a build
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sharpie.Xcode.Config;

namespace Sharpie.Xcode.Project {
	public class PBXObject {
		/// <summary>
		/// These three are set by PBXProjectFile right after Create and are null until then.
		/// </summary>
		internal string Id;
		internal PBXProjectFile ProjectFile;
		internal Dictionary<string, object> Properties;

		internal string Isa => GetString ("isa");

		/// <summary>
		/// Dictionary and list values are not strings, so they give null here.
		/// </summary>
		internal string GetString (string key) => Properties.GetValueOrDefault (key) as string;

		/// <summary>
		/// A missing key, an unknown id or a different type all give null.
		/// </summary>
		protected T GetObject<T> (string key) where T : PBXObject => ProjectFile.GetObject (GetString (key)) as T;

		protected IEnumerable<T> GetObjects<T> (string key) where T : PBXObject
		{
			// Ids that do not resolve, or resolve to another type, are dropped silently by OfType.
			return (Properties.GetValueOrDefault (key) as List<object> ?? new List<object> ())
				.Select (id => ProjectFile.GetObject (id as string)).OfType<T> ();
		}

		// The named configuration of the object's buildConfigurationList (projects and targets).
		public XCBuildConfiguration GetConfiguration (string name) => Configurations.FirstOrDefault (c => c.Name == name);

		/// <summary>
		/// Configurations sit one step away, in the XCConfigurationList the buildConfigurationList
		/// property points to.
		/// </summary>
		protected IEnumerable<XCBuildConfiguration> Configurations =>
			GetObject<PBXObject> ("buildConfigurationList")?.GetObjects<XCBuildConfiguration> ("buildConfigurations") ?? Enumerable.Empty<XCBuildConfiguration> ();

		// Build phases other than headers, and the other unmodelled isas, stay plain PBXObjects.
		internal static PBXObject Create (string isa) => isa switch {
			"PBXProject" => new PBXProject (),
			"PBXNativeTarget" => new PBXNativeTarget (),
			"PBXAggregateTarget" or "PBXLegacyTarget" => new PBXTarget (),
			"PBXTargetDependency" => new PBXTargetDependency (),
			"XCBuildConfiguration" => new XCBuildConfiguration (),
			"PBXBuildFile" => new PBXBuildFile (),
			"PBXFileReference" or "PBXReferenceProxy" or "PBXGroup" or "PBXVariantGroup" or "XCVersionGroup" => new PBXFileElement (),
			"PBXHeadersBuildPhase" => new PBXHeadersBuildPhase (),
			_ => new PBXObject (),
		};
	}

	public class PBXProject : PBXObject {
		internal IEnumerable<PBXTarget> Targets => GetObjects<PBXTarget> ("targets");

		/// <summary>
		/// project.pbxproj sits inside X.xcodeproj, so two levels up is the folder holding the
		/// .xcodeproj; projectDirPath is relative to it, and a missing one means that folder.
		/// </summary>
		internal FilePath SourceRoot => ProjectFile.Location.ParentDirectory.ParentDirectory.Combine (GetString ("projectDirPath") ?? "").FullPath;
	}

	public class XCBuildConfiguration : PBXObject {
		public string Name => GetString ("name");

		// The settings as written; list values are joined with spaces.
		public IReadOnlyDictionary<string, string> BuildSettings {
			get {
				var settings = Properties.GetValueOrDefault ("buildSettings") as Dictionary<string, object>;
				// Example: a list ("-DA", "-DB") becomes "-DA -DB".
				return (settings ?? new Dictionary<string, object> ()).ToDictionary (s => s.Key,
					s => s.Value as string ?? string.Join (" ", (IEnumerable<object>) s.Value));
			}
		}
	}

	// PBXNativeTarget, or PBXAggregateTarget / PBXLegacyTarget as this base type.
	public class PBXTarget : PBXObject {
		public string Name => GetString ("name");

		internal IEnumerable<PBXHeadersBuildPhase> HeadersBuildPhases => GetObjects<PBXHeadersBuildPhase> ("buildPhases");

		internal IEnumerable<PBXTarget> Dependencies => GetObjects<PBXTargetDependency> ("dependencies")
			.Select (d => d.Target).Where (t => t != null);

		public XCBuildConfiguration GetDefaultConfiguration ()
		{
			var list = GetObject<PBXObject> ("buildConfigurationList");
			// Uses defaultConfigurationName when it names a configuration, else the first; null
			// when the list is empty or missing.
			return GetConfiguration (list?.GetString ("defaultConfigurationName")) ?? Configurations.FirstOrDefault ();
		}
	}

	public class PBXNativeTarget : PBXTarget {
		public string ProductType => GetString ("productType");
		public PBXFileElement ProductReference => GetObject<PBXFileElement> ("productReference");
	}

	public class PBXTargetDependency : PBXObject {
		internal PBXTarget Target => GetObject<PBXTarget> ("target");
	}

	public class PBXHeadersBuildPhase : PBXObject {
		public IEnumerable<PBXBuildFile> Files => GetObjects<PBXBuildFile> ("files");
	}

	public class PBXBuildFile : PBXObject {
		public PBXFileElement FileReference => GetObject<PBXFileElement> ("fileRef");
	}

	// A file, group or reference proxy, placed by its sourceTree and path.
	public class PBXFileElement : PBXObject {
		/// <summary>
		/// Set by PBXProjectFile for each element listed in another element's children.
		/// </summary>
		internal PBXFileElement Parent;

		string Path => GetString ("path");
		/// <summary>
		/// Without name, the file name of path is used; with neither, "".
		/// </summary>
		internal string Name => GetString ("name") ?? System.IO.Path.GetFileName (Path ?? "");
		internal IEnumerable<PBXFileElement> Children => GetObjects<PBXFileElement> ("children");

		// Resolves the sourceTree: <absolute>, <group> (the enclosing groups' paths from the
		// source root), SOURCE_ROOT, or a build setting such as BUILT_PRODUCTS_DIR.
		public FilePath GetAbsolutePath (XcodeConfiguration config)
		{
			// A missing sourceTree is treated as <group>.
			var tree = GetString ("sourceTree") ?? "<group>";
			FilePath root;
			if (tree == "<absolute>")
				root = "/";
			else if (tree == "<group>" && Parent != null)
				root = Parent.GetAbsolutePath (config);
			else if (tree == "<group>" || tree == "SOURCE_ROOT")
				root = config?.EvaluateAsString ("SRCROOT") ?? ProjectFile.RootObject.SourceRoot;
			else if ((root = config?.EvaluateAsString (tree)).IsNull)
				throw new InvalidOperationException ($"{tree} is not set, so the path of {Name} is unknown");
			// Example: A.h in group "Sources" under the main group, both <group>, resolves to
			// SRCROOT/Sources/A.h.
			return root.Combine (Path ?? "").FullPath;
		}
	}
}
