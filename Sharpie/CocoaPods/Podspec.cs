/*
 * Parses podspec JSON into a tree of Podspec objects, where platform-specific sections and
 * subspecs become children linked back through Parent. Evaluate then flattens the tree for one
 * platform. RecurseEvaluate merges each spec's lists with its platform section and default
 * subspecs and drops duplicates. EvaluatePaths expands the glob patterns against the root
 * podspec's directory and removes excluded paths. FromFile reads .json files directly and sends
 * any other file through `pod ipc spec` first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sharpie.CocoaPods {
	public sealed class Podspec {
		public FilePath FileName { get; private set; }
		public string Name { get; private set; }
		public string Version { get; private set; }
		public string PrepareCommand { get; private set; }

		public List<Platform> Platforms { get; } = new List<Platform> ();
		/// <summary>
		/// Keyed by "ios", "osx" or "watchos"; each value is a child spec holding that platform's
		/// overrides.
		/// </summary>
		public Dictionary<string, Podspec> PlatformSpecs { get; } = new Dictionary<string, Podspec> ();
		public List<Podspec> Subspecs { get; } = new List<Podspec> ();
		/// <summary>
		/// Holds references to members of Subspecs, not separate copies.
		/// </summary>
		public List<Podspec> DefaultSubspecs { get; } = new List<Podspec> ();

		public List<FilePath> ExcludeFiles { get; } = new List<FilePath> ();
		public List<FilePath> SourceFiles { get; } = new List<FilePath> ();
		public List<FilePath> PublicHeaderFiles { get; } = new List<FilePath> ();
		public List<string> Frameworks { get; } = new List<string> ();
		public List<string> CompilerFlags { get; } = new List<string> ();

		/// <summary>
		/// Null only for the root spec. JSON serialization skips it, because each child's Parent
		/// points back to a spec that lists that child.
		/// </summary>
		[JsonIgnore]
		public Podspec Parent { get; private set; }
		[JsonIgnore]
		public Podspec Root {
			get {
				var spec = this;
				while (spec.Parent != null)
					spec = spec.Parent;
				return spec;
			}
		}

		/// <summary>
		/// Names are pushed from this spec up to the root, so the stack enumerates the root first:
		/// subspec Core of pod Foo gives Foo/Core.
		/// </summary>
		public string FullName {
			get {
				var segments = new Stack<string> ();
				for (var spec = this; spec != null; spec = spec.Parent) {
					segments.Push(spec.Name);
				}
				return String.Join ("/", segments);
			}
		}
		/// <summary>
		/// Each directory that holds a public header appears once; the result is empty until
		/// headers are listed or Evaluate fills them from the source files.
		/// </summary>
		public IEnumerable<FilePath> IncludeSearchPaths {
			get { return PublicHeaderFiles.Select (header => header.ParentDirectory).Distinct (); }
		}

		/// <summary>
		/// Deserializes into a JToken tree and casts it to JObject, so a top level that is not an
		/// object throws InvalidCastException.
		/// </summary>
		static Podspec FromReader (StreamReader reader, FilePath podspecFile)
		{
			JsonSerializer serializer = new JsonSerializer ();
			var rawJson = serializer.Deserialize (new JsonTextReader (reader));
			return new Podspec (null, (JObject) rawJson, podspecFile);
		}

		public static Podspec FromFile (FilePath podspecFile)
		{
			// Files that are already JSON are read directly; any other file is passed to `pod ipc
			// spec`, and that command's standard output is parsed as JSON.
			if (podspecFile.Extension == ".json") {
				using (var reader = new StreamReader (podspecFile)) {
					return FromReader (reader, podspecFile);
				}
			}

			return Pod.Run<Podspec> (new ProcessArguments {
				"ipc",
				"spec",
				podspecFile,
			}, (stdout, stderr) => FromReader (stdout, podspecFile), true, true);
		}

		/// <summary>
		/// Builds a spec with empty lists; RecurseEvaluate fills it when it flattens a spec.
		/// </summary>
		private Podspec (Podspec parent)
		{
			Parent = parent;
		}

		/// <summary>
		/// Only FromReader passes a file name, so only root specs have one; Root.FileName is the
		/// base for all glob expansion.
		/// </summary>
		private Podspec (Podspec parent, JObject json, FilePath fileName = new FilePath ())
		{
			FileName = fileName;
			Parent = parent;

			Name = json ["name"]?.ToString ();
			Version = json ["version"]?.ToString ();
			PrepareCommand = json ["prepare_command"]?.ToString ();

			// Each property maps a platform name to a minimum version string, e.g. "ios": "8.0"
			// gives ios 8.0; text that does not parse leaves Version null.
			if (json ["platforms"] is JObject platforms)
				Platforms.AddRange (platforms.Properties ().Select (property => {
					System.Version version = null;

					var versionString = property.Value.ToString ();
					if (versionString != null)
						System.Version.TryParse (versionString, out version);

					return new Platform (property.Name, version);
				}));

			// Platform sections become children of this spec, so their Root still resolves to the
			// file's spec.
			foreach (var platformName in new [] { "ios", "osx", "watchos" }) {
				if (json [platformName] is JObject platform)
					PlatformSpecs.Add (platformName, new Podspec (this, platform));
			}

			// Each array element is cast to JObject, and an element that is not an object throws.
			if (json ["subspecs"] is JArray subspecs)
				Subspecs.AddRange (subspecs.Children ().Select (child => new Podspec (this, (JObject) child)));

			// Named defaults are looked up among the subspecs parsed just above, so subspecs must
			// be read first; unknown names are dropped. When default_subspecs is absent, every
			// subspec is a default.
			if (json ["default_subspecs"] != null) {
				foreach (var name in ReadStringArray (json ["default_subspecs"])) {
					var podspec = Subspecs.FirstOrDefault (s => s.Name == name);
					if (podspec != null)
						DefaultSubspecs.Add (podspec);
				}
			} else {
				DefaultSubspecs.AddRange (Subspecs);
			}

			ExcludeFiles.AddRange (ReadStringArray (json ["exclude_files"]).Select (file => new FilePath (file)));
			SourceFiles.AddRange (ReadStringArray (json ["source_files"]).Select (file => new FilePath (file)));
			PublicHeaderFiles.AddRange (ReadStringArray (json ["public_header_files"]).Select (file => new FilePath (file)));
			CompilerFlags.AddRange (ReadStringArray (json ["compiler_flags"]));
			Frameworks.AddRange (ReadStringArray (json ["frameworks"]));
		}

		/// <summary>
		/// Accepts a single string or an array, so "a.m" and ["a.m", "b.m"] both work; null and
		/// other token types yield nothing.
		/// </summary>
		static IEnumerable<string> ReadStringArray (JToken token)
		{
			if (token != null) {
				if (token.Type == JTokenType.String) {
					yield return token.ToString ();
				} else if (token.Type == JTokenType.Array) {
					foreach (var child in ((JArray) token).Children ()) {
						yield return child.ToString ();
					}
				}
			}
		}

		/// <summary>
		/// A spec that lists no platforms is valid everywhere; otherwise only the name is compared,
		/// never the version.
		/// </summary>
		public bool IsValidForPlatform (Platform platform)
		{
			if (Platforms.Count > 0 && !Platforms.Any (p => p.Name == platform.Name))
				return false;

			return true;
		}

		/// <summary>
		/// Globs are expanded once, on the merged result, after flattening.
		/// </summary>
		public Podspec Evaluate (Platform platform)
		{
			var flattenedSpec = RecurseEvaluate (null, platform);
			flattenedSpec.EvaluatePaths ();
			return flattenedSpec;
		}

		/// <summary>
		/// Returns null when the platform is excluded, so the caller skips this branch. Only the
		/// root copies its name, version and file; nested results serve only as list sources for
		/// their parent.
		/// </summary>
		Podspec RecurseEvaluate (Podspec parent, Platform platform)
		{
			if (!IsValidForPlatform (platform))
				return null;

			var spec = new Podspec (parent);
			if (Parent == null) {
				spec.FileName = FileName;
				spec.Name = Name;
				spec.Version = Version;
				spec.PrepareCommand = PrepareCommand;
			}

			// This spec is merged directly rather than recursed into, which would recurse without
			// end. Its platform section and default subspecs are each flattened with the new spec
			// as parent.
			var recurseSpecs = new List<Podspec> { this };

			Podspec platformSpec;
			if (PlatformSpecs.TryGetValue (platform.Name, out platformSpec))
				recurseSpecs.Add (platformSpec);

			recurseSpecs.AddRange (DefaultSubspecs);

			foreach (var subspec in recurseSpecs) {
				var subevaluated = subspec == this ? subspec : subspec.RecurseEvaluate (spec, platform);
				if (subevaluated == null)
					continue;

				AddRangeDistinct (spec.Platforms, subevaluated.Platforms);
				AddRangeDistinct (spec.ExcludeFiles, subevaluated.ExcludeFiles);
				AddRangeDistinct (spec.SourceFiles, subevaluated.SourceFiles);
				AddRangeDistinct (spec.PublicHeaderFiles, subevaluated.PublicHeaderFiles);
				AddRangeDistinct (spec.CompilerFlags, subevaluated.CompilerFlags);
				AddRangeDistinct (spec.Frameworks, subevaluated.Frameworks);
			}

			return spec;
		}

		/// <summary>
		/// Uses List.Contains for each item, so cost grows with the size of target times the size
		/// of source.
		/// </summary>
		static void AddRangeDistinct<T> (List<T> target, IEnumerable<T> source)
		{
			target.AddRange (source.Where (item => !target.Contains (item)));
		}

		/// <summary>
		/// Excludes are expanded first, because the source and header passes subtract the
		/// already-expanded exclude paths.
		/// </summary>
		void EvaluatePaths ()
		{
			EvaluatePaths (ExcludeFiles);
			EvaluatePaths (SourceFiles);
			EvaluatePaths (PublicHeaderFiles);

			// default to all headers in source files when public header files aren't specified
			if (PublicHeaderFiles.Count == 0)
				PublicHeaderFiles.AddRange (SourceFiles.Where (p => p.Extension == ".h"));
		}

		/// <summary>
		/// When Root.FileName equals null the raw patterns are kept; otherwise each pattern is
		/// globbed relative to the root podspec's directory.
		/// </summary>
		void EvaluatePaths (List<FilePath> paths)
		{
			if (Root.FileName == null)
				return;

			var eval = paths.SelectMany (path => Glob.Expand (Root.FileName.ParentDirectory, path)).Select (path => (FilePath) path);

			// The exclude list itself is only expanded, never filtered against itself.
			if (paths != ExcludeFiles)
				eval = eval.Where (path => !ExcludeFiles.Contains (path));

			// The query must be materialized before Clear, because the lazy query still reads
			// paths.
			var distinctEval = eval.ToList ();

			paths.Clear ();
			paths.AddRange (distinctEval);
		}

		/// <summary>
		/// Settings come from PodspecSerializerSettings; the JsonIgnore attributes keep Parent and
		/// Root out of the output.
		/// </summary>
		public void WriteJson (TextWriter writer)
		{
			var serializer = JsonSerializer.Create (new PodspecSerializerSettings {});
			serializer.Serialize (writer, this);
		}
	}
}
