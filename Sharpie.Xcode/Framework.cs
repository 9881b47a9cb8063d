using System;

namespace Sharpie.Xcode {
	public class FrameworkException : Exception {
		public FrameworkException (string message) : base (message)
		{
		}
	}

	/// <summary>
	/// A Foo.framework bundle: Headers/Foo.h is its umbrella header unless told otherwise.
	/// </summary>
	public class Framework {
		Sdk sdk;
		bool sdkRead;

		public FilePath Location { get; }
		public string Name { get; }
		public string UmbrellaHeaderName { get; set; }

		internal Framework (FilePath location, Sdk sdk)
		{
			Location = location.FullPath;
			Name = Location.NameWithoutExtension;
			UmbrellaHeaderName = Name;
			this.sdk = sdk;
			sdkRead = sdk != null;
		}

		public static Framework Load (FilePath location)
		{
			if (location.IsNull || !location.DirectoryExists)
				throw new FrameworkException ($"framework '{location}' is not a directory");
			if (location.Extension != ".framework")
				throw new FrameworkException ($"'{location}' is not a framework (the name must end in .framework)");
			return new Framework (location, null);
		}

		public FilePath HeadersDirectory => Location.Combine ("Headers");

		public FilePath UmbrellaHeaderFile => HeadersDirectory.Combine (UmbrellaHeaderName + ".h");

		public FilePath ModuleMapFile => Location.Combine ("Modules", "module.modulemap");

		/// <summary>
		/// The folder holding the framework, as Clang's -F takes it.
		/// </summary>
		public FilePath ClangSearchDirectory => Location.ParentDirectory;

		/// <summary>
		/// The SDK named by DTSDKName in the framework's Info.plist, or null.
		/// </summary>
		public Sdk Sdk {
			get {
				if (!sdkRead) {
					sdkRead = true;
					var info = PropertyList.ReadXml (Location.Combine ("Info.plist")) ?? PropertyList.ReadXml (Location.Combine ("Resources", "Info.plist"));
					var sdkName = info?.GetString ("DTSDKName");
					if (!string.IsNullOrEmpty (sdkName))
						sdk = Application.GetSdkForTooling (sdkName);
				}
				return sdk;
			}
		}

		public override string ToString () => Location;
	}
}
