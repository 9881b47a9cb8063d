/*
 * Maps one target entry of the Podfile YAML: its abstract flag, its name and its platform as raw
 * string pairs.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace Sharpie.CocoaPods
{
	public class TargetDefinition
	{
		[YamlMember(Alias = "abstract")]
		public bool IsAbstract { get; set; } = false;

		[YamlMember(Alias = "name")]
		public string Name { get; set; } = null;

		[YamlMember(Alias = "platform")]
		public Dictionary<string, string> Platform { get; set; } = null;
	}
}
