/*
 * Names a pod at one version and finds its JSON podspec in the local CocoaPods master specs
 * repository under the user's home folder, loading it through Podspec.FromFile.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sharpie.CocoaPods {
	public class PodIdentifier {
		public string Name { get; set; }
		public string Version { get; set; }

		public FilePath PodspecPath
		{
			get {
				return new FilePath (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile))
					.Combine (".cocoapods", "repos", "master", "Specs", Name, Version, Name + ".podspec.json");
			}
		}

		public Podspec LoadPodspec ()
		{
			return Podspec.FromFile (PodspecPath);
		}
	}
}
