/*
 * Holds the target definitions read from Podfile YAML; Deserialize ignores keys that have no
 * matching property.
 */
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.TypeInspectors;

namespace Sharpie.CocoaPods
{
	public class Podfile
	{
		[YamlMember(Alias = "target_definitions")]
		public List<TargetDefinition> TargetDefinitions { get; set; } = null;

		public static Podfile Deserialize(TextReader reader) =>
			new DeserializerBuilder()
			.IgnoreUnmatchedProperties()
			.Build().Deserialize<Podfile>(reader);
	}
}
