using System;
using System.Collections.Generic;
using System.Linq;
using Sharpie.Xcode.Config;

namespace Sharpie.Xcode.Project {
	/// <summary>
	/// An object of a project.pbxproj file: its id, its isa and its properties as read.
	/// </summary>
	public class PBXObject {
		public string Id { get; internal set; }
		public PBXProjectFile ProjectFile { get; internal set; }
		public IReadOnlyDictionary<string, object> Properties { get; internal set; }

		public string Isa => GetString ("isa");

		public string GetString (string key) => Properties.GetValueOrDefault (key) as string;

		protected T GetObject<T> (string key) where T : PBXObject => ProjectFile.GetObject (GetString (key)) as T;

		protected IEnumerable<T> GetObjects<T> (string key) where T : PBXObject
		{
			return (Properties.GetValueOrDefault (key) as List<object> ?? new List<object> ())
				.Select (id => ProjectFile.GetObject (id as string)).OfType<T> ();
		}

		internal static PBXObject Create (string isa)
		{
			switch (isa) {
			case "PBXProject": return new PBXProject ();
			case "PBXNativeTarget": return new PBXNativeTarget ();
			case "PBXAggregateTarget":
			case "PBXLegacyTarget": return new PBXTarget ();
			case "PBXTargetDependency": return new PBXTargetDependency ();
			case "XCConfigurationList": return new XCConfigurationList ();
			case "XCBuildConfiguration": return new XCBuildConfiguration ();
			case "PBXBuildFile": return new PBXBuildFile ();
			case "PBXFileReference": return new PBXFileReference ();
			case "PBXReferenceProxy": return new PBXFileElement ();
			case "PBXGroup":
			case "PBXVariantGroup":
			case "XCVersionGroup": return new PBXGroup ();
			case "PBXHeadersBuildPhase": return new PBXHeadersBuildPhase ();
			case "PBXSourcesBuildPhase": return new PBXSourcesBuildPhase ();
			case "PBXFrameworksBuildPhase": return new PBXFrameworksBuildPhase ();
			case "PBXResourcesBuildPhase": return new PBXResourcesBuildPhase ();
			case "PBXCopyFilesBuildPhase": return new PBXCopyFilesBuildPhase ();
			case "PBXShellScriptBuildPhase": return new PBXShellScriptBuildPhase ();
			default: return new PBXObject ();
			}
		}

		public override string ToString () => $"{Isa} {Id}";
	}

	public class PBXProject : PBXObject {
		public PBXGroup MainGroup => GetObject<PBXGroup> ("mainGroup");
		public IEnumerable<PBXTarget> Targets => GetObjects<PBXTarget> ("targets");
		public XCConfigurationList BuildConfigurationList => GetObject<XCConfigurationList> ("buildConfigurationList");

		/// <summary>
		/// The folder that SOURCE_ROOT and the main group are relative to.
		/// </summary>
		public FilePath SourceRoot => ProjectFile.Location.ParentDirectory.ParentDirectory.Combine (GetString ("projectDirPath") ?? "").FullPath;

		public XCBuildConfiguration GetConfiguration (string name) => BuildConfigurationList?.GetConfiguration (name);
	}

	public class XCConfigurationList : PBXObject {
		public IEnumerable<XCBuildConfiguration> BuildConfigurations => GetObjects<XCBuildConfiguration> ("buildConfigurations");
		public string DefaultConfigurationName => GetString ("defaultConfigurationName");

		public XCBuildConfiguration GetConfiguration (string name) => BuildConfigurations.FirstOrDefault (c => c.Name == name);
	}

	public class XCBuildConfiguration : PBXObject {
		public string Name => GetString ("name");

		/// <summary>
		/// The settings as written; list values are joined with spaces.
		/// </summary>
		public IReadOnlyDictionary<string, string> BuildSettings {
			get {
				var settings = Properties.GetValueOrDefault ("buildSettings") as Dictionary<string, object>;
				return (settings ?? new Dictionary<string, object> ()).ToDictionary (s => s.Key,
					s => s.Value as string ?? string.Join (" ", (IEnumerable<object>) s.Value));
			}
		}
	}

	/// <summary>
	/// A target: PBXNativeTarget, or PBXAggregateTarget / PBXLegacyTarget as this base type.
	/// </summary>
	public class PBXTarget : PBXObject {
		public string Name => GetString ("name");
		public string ProductName => GetString ("productName") ?? Name;
		public XCConfigurationList BuildConfigurationList => GetObject<XCConfigurationList> ("buildConfigurationList");
		public IEnumerable<PBXBuildPhase> BuildPhases => GetObjects<PBXBuildPhase> ("buildPhases");

		/// <summary>
		/// The targets of this project that this one depends on.
		/// </summary>
		public IEnumerable<PBXTarget> Dependencies => GetObjects<PBXTargetDependency> ("dependencies")
			.Select (d => d.Target).Where (t => t != null);

		public XCBuildConfiguration GetConfiguration (string name) => BuildConfigurationList?.GetConfiguration (name);

		public XCBuildConfiguration GetDefaultConfiguration ()
		{
			var list = BuildConfigurationList;
			return list?.GetConfiguration (list.DefaultConfigurationName) ?? list?.BuildConfigurations.FirstOrDefault ();
		}
	}

	public class PBXNativeTarget : PBXTarget {
		public string ProductType => GetString ("productType");
		public PBXFileReference ProductReference => GetObject<PBXFileReference> ("productReference");
	}

	public class PBXTargetDependency : PBXObject {
		public PBXTarget Target => GetObject<PBXTarget> ("target");
	}

	public class PBXBuildPhase : PBXObject {
		public IEnumerable<PBXBuildFile> Files => GetObjects<PBXBuildFile> ("files");
	}

	public class PBXHeadersBuildPhase : PBXBuildPhase {
	}

	public class PBXSourcesBuildPhase : PBXBuildPhase {
	}

	public class PBXFrameworksBuildPhase : PBXBuildPhase {
	}

	public class PBXResourcesBuildPhase : PBXBuildPhase {
	}

	public class PBXCopyFilesBuildPhase : PBXBuildPhase {
	}

	public class PBXShellScriptBuildPhase : PBXBuildPhase {
	}

	public class PBXBuildFile : PBXObject {
		public PBXFileElement FileReference => GetObject<PBXFileElement> ("fileRef");
	}

	/// <summary>
	/// A file, group or reference proxy, placed by its sourceTree and path.
	/// </summary>
	public class PBXFileElement : PBXObject {
		public string Path => GetString ("path");
		public string Name => GetString ("name") ?? System.IO.Path.GetFileName (Path ?? "");
		public string SourceTree => GetString ("sourceTree") ?? "<group>";
		public PBXGroup Parent { get; internal set; }

		/// <summary>
		/// Resolves the sourceTree: &lt;absolute&gt;, &lt;group&gt; (the enclosing groups' paths from
		/// the project's source root), SOURCE_ROOT, or a build setting such as BUILT_PRODUCTS_DIR,
		/// SDKROOT or DEVELOPER_DIR taken from the configuration.
		/// </summary>
		public FilePath GetAbsolutePath (XcodeConfiguration config)
		{
			var project = ProjectFile.RootObject;
			FilePath root;
			switch (SourceTree) {
			case "<absolute>":
				root = "/";
				break;
			case "<group>":
				root = Parent != null ? Parent.GetAbsolutePath (config) : (FilePath) (config?.EvaluateAsString ("SRCROOT") ?? project.SourceRoot);
				break;
			case "SOURCE_ROOT":
				root = config?.EvaluateAsString ("SRCROOT") ?? project.SourceRoot;
				break;
			default:
				root = config?.EvaluateAsString (SourceTree);
				if (root.IsNull)
					throw new InvalidOperationException ($"{SourceTree} is not set, so the path of {Name} is unknown");
				break;
			}
			return root.Combine (Path ?? "").FullPath;
		}
	}

	public class PBXFileReference : PBXFileElement {
		public string FileType => GetString ("explicitFileType") ?? GetString ("lastKnownFileType");
	}

	public class PBXGroup : PBXFileElement {
		public IEnumerable<PBXFileElement> Children => GetObjects<PBXFileElement> ("children");
	}
}
