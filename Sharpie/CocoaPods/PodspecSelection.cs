/*
 * Carries one requested pod through resolution: Query fills MatchingIdentifier, Validate resolves
 * subspec names against the loaded podspec, and WritePodfileEntry writes the resulting pod lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sharpie.CocoaPods
{
	public class PodspecSelection
	{
		public string RequestedName { get; set; } = null;
		public PodIdentifier MatchingIdentifier { get; set; } = null;
		public List<string> RequestedSubspecs { get; } = new List<string>();
		public List<Podspec> MatchingSubspecs { get; } = new List<Podspec>();
		public List<string> InvalidSubspecs { get; } = new List<string> ();
		public void Validate(Platform platform)
		{
			// Unmatched selections from Query have no identifier and fail here.
			if (MatchingIdentifier == null)
				throw new Exception();
			
			var podspec = MatchingIdentifier.LoadPodspec();
			if (podspec == null)
				throw new FileNotFoundException(MatchingIdentifier.PodspecPath);
			
			// Every requested name is checked before throwing, so InvalidSubspecs collects all
			// unknown names, not just the first.
			foreach (var requestedSubspec in RequestedSubspecs)
			{
				var subspec = podspec.Subspecs?.Find(s => string.Equals(s.Name, requestedSubspec, StringComparison.OrdinalIgnoreCase));
				if (subspec == null)
					InvalidSubspecs.Add(requestedSubspec);
				else
					MatchingSubspecs.Add(subspec);
			}

			if (InvalidSubspecs.Count > 0)
				throw new Exception();

			// When no subspecs were requested, falls back to the podspec's default subspecs that
			// are valid for the platform.
			if (MatchingSubspecs.Count == 0)
				MatchingSubspecs.AddRange(podspec.DefaultSubspecs.Where(spec => spec.IsValidForPlatform(platform)));
		}

		public void WritePodfileEntry(TextWriter writer)
		{
			// Podfile entry
			if (MatchingSubspecs.Count == 0)
			{
				// With no resolved subspecs, writes a bare line without a version, e.g. pod 'Foo'.
				writer.WriteLine("pod '{0}'", MatchingIdentifier.Name);
			}
			else
			{
				// Writes one line per subspec using its FullName, pinned to the root spec's
				// version.
				foreach (var spec in MatchingSubspecs)
					writer.WriteLine("pod '{0}', '{1}'", spec.FullName, spec.Root.Version);
			}
		}
	}
}
