using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sharpie.Xcode.Project.Evaluation;

namespace Sharpie.Xcode.Project {
	/// <summary>
	/// A .xcodeproj bundle and its parsed project.pbxproj.
	/// </summary>
	public class XcodeProject {
		public FilePath Location { get; }
		public PBXProjectFile PBXProjectFile { get; }

		/// <summary>
		/// A null path means the one .xcodeproj in the current directory.
		/// </summary>
		public XcodeProject (FilePath projectFile)
		{
			if (projectFile.IsNull) {
				var found = Directory.GetDirectories (".", "*.xcodeproj");
				if (found.Length != 1)
					throw new FileNotFoundException (found.Length == 0
						? "no .xcodeproj found in the current directory"
						: "more than one .xcodeproj in the current directory; name one");
				projectFile = found [0];
			}
			if (projectFile.Name == "project.pbxproj")
				projectFile = projectFile.ParentDirectory;
			Location = projectFile.FullPath;
			PBXProjectFile = new PBXProjectFile (Location.Combine ("project.pbxproj"));
		}

		public PBXProject Project => PBXProjectFile.RootObject;

		public IEnumerable<PBXTarget> Targets => Project.Targets;

		public PBXTarget GetTarget (string name) => Targets.FirstOrDefault (t => t.Name == name);

		/// <summary>
		/// The first target that is not a test bundle and, unless allowed, not a framework.
		/// </summary>
		public PBXTarget GetDefaultTarget (bool allowFramework)
		{
			return Targets.FirstOrDefault (t => {
				var type = (t as PBXNativeTarget)?.ProductType ?? "";
				return !type.Contains ("test") && (allowFramework || type != "com.apple.product-type.framework");
			});
		}

		public PBXProjectEvaluator CreateEvaluator () => new PBXProjectEvaluator (this);
	}

	/// <summary>
	/// The parsed project.pbxproj: its top-level properties and its objects by id.
	/// </summary>
	public class PBXProjectFile {
		readonly Dictionary<string, PBXObject> objects = new Dictionary<string, PBXObject> ();
		readonly Dictionary<string, object> properties;

		public FilePath Location { get; }
		public PBXProject RootObject { get; }
		public IEnumerable<PBXObject> Objects => objects.Values;

		public PBXProjectFile (FilePath location)
		{
			Location = location.FullPath;
			if (!Location.FileExists)
				throw new FileNotFoundException ($"'{Location}' does not exist", Location);
			properties = PropertyList.ParseText (File.ReadAllText (Location)) as Dictionary<string, object>;
			if (properties?.GetValueOrDefault ("objects") is not Dictionary<string, object> all)
				throw new FormatException ($"'{Location}' is not an Xcode project file (no objects)");
			foreach (var entry in all) {
				var props = entry.Value as Dictionary<string, object> ?? new Dictionary<string, object> ();
				var obj = PBXObject.Create (props.GetValueOrDefault ("isa") as string);
				obj.Id = entry.Key;
				obj.ProjectFile = this;
				obj.Properties = props;
				objects [entry.Key] = obj;
			}
			foreach (var group in objects.Values.OfType<PBXGroup> ()) {
				foreach (var child in group.Children)
					child.Parent = group;
			}
			RootObject = GetObject (properties.GetString ("rootObject")) as PBXProject
				?? throw new FormatException ($"'{Location}' has no PBXProject root object");
		}

		public PBXObject GetObject (string id) => id != null && objects.TryGetValue (id, out var obj) ? obj : null;

		/// <summary>
		/// Writes every object, grouped by isa, with its properties; references to other objects
		/// are followed by the object's isa and name.
		/// </summary>
		public void DumpInternalRepresentation (TextWriter writer)
		{
			writer.WriteLine ("// {0}", Location);
			foreach (var property in properties.Where (p => p.Key != "objects"))
				WriteProperty (writer, 0, property.Key, property.Value);
			foreach (var obj in objects.Values.OrderBy (o => o.Isa, StringComparer.Ordinal)) {
				writer.WriteLine ();
				writer.WriteLine ("{0} {1}{2}", obj.Isa, obj.Id, Describe (obj));
				foreach (var property in obj.Properties.Where (p => p.Key != "isa"))
					WriteProperty (writer, 1, property.Key, property.Value);
			}
		}

		void WriteProperty (TextWriter writer, int indent, string key, object value)
		{
			var tabs = new string ('\t', indent);
			writer.Write (tabs);
			if (key != null)
				writer.Write ("{0} = ", key);
			if (value is Dictionary<string, object> dict) {
				writer.WriteLine ("{");
				foreach (var item in dict)
					WriteProperty (writer, indent + 1, item.Key, item.Value);
				writer.WriteLine (tabs + "}");
			} else if (value is List<object> list) {
				writer.WriteLine ("(");
				foreach (var item in list)
					WriteProperty (writer, indent + 1, null, item);
				writer.WriteLine (tabs + ")");
			} else {
				var referenced = GetObject (value as string);
				writer.WriteLine (referenced != null ? $"{value} -> {referenced.Isa}{Describe (referenced)}" : ProcessArguments.Quote ((string) value));
			}
		}

		static string Describe (PBXObject obj)
		{
			var name = obj.GetString ("name") ?? obj.GetString ("path");
			if (name == null && obj is PBXBuildFile file)
				name = file.FileReference?.Name;
			return name == null ? "" : $" \"{name}\"";
		}
	}
}
