/*
 * Opens an Xcode project and loads its project.pbxproj into memory. PBXProjectFile parses the text
 * plist, creates one PBXObject per entry, then links file elements to their groups, then resolves
 * the root project. After construction the file is not read again. XcodeProject adds target
 * selection, and PBXProjectFile adds a text dump for inspection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sharpie.Xcode.Project.Evaluation;

namespace Sharpie.Xcode.Project {
	public class XcodeProject {
		public PBXProjectFile PBXProjectFile { get; }

		// A null path means the one .xcodeproj in the current directory.
		public XcodeProject (FilePath projectFile)
		{
			if (projectFile.IsNull) {
				// Only the current directory is searched, not its subfolders, and exactly one
				// match is required.
				var found = Directory.GetDirectories (".", "*.xcodeproj");
				if (found.Length != 1)
					throw new FileNotFoundException (found.Length == 0
						? "no .xcodeproj found in the current directory"
						: "more than one .xcodeproj in the current directory; name one");
				projectFile = found [0];
			}
			// Either the .xcodeproj folder or the project.pbxproj inside it is accepted.
			if (projectFile.Name == "project.pbxproj")
				projectFile = projectFile.ParentDirectory;
			PBXProjectFile = new PBXProjectFile (projectFile.Combine ("project.pbxproj"));
		}

		public PBXProject Project => PBXProjectFile.RootObject;

		public PBXTarget GetTarget (string name) => Project.Targets.FirstOrDefault (t => t.Name == name);

		// The first target that is not a test bundle and, unless allowed, not a framework.
		public PBXTarget GetDefaultTarget (bool allowFramework)
		{
			// Targets are tried in the project's order. A non-native target has type "" and
			// passes. Contains is case-sensitive, so "com.apple.product-type.bundle.unit-test" is
			// skipped.
			return Project.Targets.FirstOrDefault (t => {
				var type = (t as PBXNativeTarget)?.ProductType ?? "";
				return !type.Contains ("test") && (allowFramework || type != "com.apple.product-type.framework");
			});
		}

		public PBXProjectEvaluator CreateEvaluator () => new PBXProjectEvaluator ();
	}

	public class PBXProjectFile {
		/// <summary>
		/// Every object in the file, keyed by its id; GetObject resolves references through it.
		/// </summary>
		readonly Dictionary<string, PBXObject> objects = new Dictionary<string, PBXObject> ();
		/// <summary>
		/// The top-level keys, such as rootObject and objects.
		/// </summary>
		readonly Dictionary<string, object> properties;

		internal FilePath Location { get; }
		internal PBXProject RootObject { get; }

		internal PBXProjectFile (FilePath location)
		{
			Location = location.FullPath;
			if (!Location.FileExists)
				throw new FileNotFoundException ($"'{Location}' does not exist", Location);
			properties = PropertyList.ParseText (File.ReadAllText (Location)) as Dictionary<string, object>;
			if (properties?.GetValueOrDefault ("objects") is not Dictionary<string, object> all)
				throw new FormatException ($"'{Location}' is not an Xcode project file (no objects)");
			foreach (var entry in all) {
				// A non-dictionary entry gets empty properties and a null isa, so it becomes a
				// plain PBXObject.
				var props = entry.Value as Dictionary<string, object> ?? new Dictionary<string, object> ();
				var obj = PBXObject.Create (props.GetValueOrDefault ("isa") as string);
				obj.Id = entry.Key;
				obj.ProjectFile = this;
				obj.Properties = props;
				objects [entry.Key] = obj;
			}
			// Parents are linked in a second pass because children are ids that resolve only once
			// every object exists; a child listed by two groups keeps the last one iterated.
			foreach (var group in objects.Values.OfType<PBXFileElement> ()) {
				foreach (var child in group.Children)
					child.Parent = group;
			}
			RootObject = GetObject (properties.GetString ("rootObject")) as PBXProject
				?? throw new FormatException ($"'{Location}' has no PBXProject root object");
		}

		/// <summary>
		/// A null or unknown id gives null.
		/// </summary>
		internal PBXObject GetObject (string id) => id != null && objects.TryGetValue (id, out var obj) ? obj : null;

		// Objects are grouped by isa; a reference is followed by the referenced isa and name.
		public void DumpInternalRepresentation (TextWriter writer)
		{
			writer.WriteLine ("// {0}", Location);
			foreach (var property in properties.Where (p => p.Key != "objects"))
				WriteProperty (writer, 0, property.Key, property.Value);
			// OrderBy is stable, so objects of the same isa keep the dictionary's order.
			foreach (var obj in objects.Values.OrderBy (o => o.Isa, StringComparer.Ordinal)) {
				writer.WriteLine ();
				writer.WriteLine ("{0} {1}{2}", obj.Isa, obj.Id, Describe (obj));
				foreach (var property in obj.Properties.Where (p => p.Key != "isa"))
					WriteProperty (writer, 1, property.Key, property.Value);
			}
		}

		void WriteProperty (TextWriter writer, int indent, string key, object value)
		{
			// Dictionaries print in braces and lists in parentheses, recursing one tab deeper;
			// list items pass a null key so no "key =" is written.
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
				// A string that is an object id is shown with that object's isa and name; any
				// other scalar is quoted.
				var referenced = GetObject (value as string);
				writer.WriteLine (referenced != null ? $"{value} -> {referenced.Isa}{Describe (referenced)}" : ProcessArguments.Quote ((string) value));
			}
		}

		static string Describe (PBXObject obj)
		{
			// A PBXBuildFile has no name or path, so it is described by the file it references.
			var name = obj.GetString ("name") ?? obj.GetString ("path") ?? (obj as PBXBuildFile)?.FileReference?.Name;
			return name == null ? "" : $" \"{name}\"";
		}
	}
}
