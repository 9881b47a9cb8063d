/*
 * Holds a CocoaPods platform name with an optional minimum version and converts it between three
 * forms: Podfile syntax, Xcode SDK names, and the Sdk type via ToCocoaPodsPlatform.
 */
using System;
using Sharpie.Xcode;

namespace Sharpie.CocoaPods {
	public struct Platform {
		public string Name { get; private set; }
		public Version Version { get; private set; }
		/// <summary>
		/// A default Platform has a null Name; ToCocoaPodsPlatform returns one for any SDK it
		/// cannot map.
		/// </summary>
		public bool IsValid { get { return Name != null; } }

		public Platform (string name, Version version)
		{
			Name = name;
			Version = version;
		}

		public override string ToString ()
		{
			if (Version == null)
				return Name;
			return $"{Name} {Version}";
		}

		/// <summary>
		/// Example: ios with version 9.0 gives :ios, '9.0', while ios with no version gives :ios.
		/// </summary>
		public string ToPodfileString ()
		{
			if (Version == null)
				return $":{Name}";
			return $":{Name}, '{Version}'";
		}

		/// <summary>
		/// Reverses ToCocoaPodsPlatform for the three known names; any other name, including the
		/// null Name of an invalid Platform, throws.
		/// </summary>
		public string ToXcodeSdkName ()
		{
			switch (Name) {
			case "ios":
				return "iphoneos";
			case "osx":
				return "macosx";
			case "watchos":
				return "watchos";
			default:
				throw new NotSupportedException ("cannot map CocoaPod platform to Xcode SDK name: " + Name);
			}
		}
	}

	public static class SdkExtensions {
		public static Platform ToCocoaPodsPlatform (this Sdk sdk)
		{
			// A null sdk or a null Platform falls through to default, giving an invalid Platform
			// instead of throwing.
			switch (sdk?.Platform?.Identifier) {
			case "iphoneos":
				return new Platform ("ios", sdk.Version);
			case "macosx":
				return new Platform ("osx", sdk.Version);
			case "watchos":
				return new Platform ("watchos", sdk.Version);
			default:
				return new Platform ();
			}
		}
	}
}
