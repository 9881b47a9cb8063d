/*
 * Models a .framework bundle and the paths inside it. Load checks a path given by the user;
 * frameworks listed by an Sdk carry that SDK. For a loaded framework, Sdk is found lazily from
 * DTSDKName in Info.plist through Application.GetSdkForTooling.
 */
using System;

namespace Sharpie.Xcode {
	public class FrameworkException : Exception {
		public FrameworkException (string message) : base (message)
		{
		}
	}

	// A Foo.framework bundle: Headers/Foo.h is its umbrella header unless told otherwise.
	public class Framework {
		Sdk sdk;

		public FilePath Location { get; }
		public string Name { get; }
		public string UmbrellaHeaderName { get; set; }

		internal Framework (FilePath location, Sdk sdk)
		{
			Location = location.FullPath;
			// Example: Foo.framework gives Name and UmbrellaHeaderName "Foo"; setting
			// UmbrellaHeaderName changes UmbrellaHeaderFile.
			Name = UmbrellaHeaderName = Location.NameWithoutExtension;
			this.sdk = sdk;
		}

		public static Framework Load (FilePath location)
		{
			// The existence check runs before the extension check, so a missing path reports that
			// it is not a directory.
			if (location.IsNull || !location.DirectoryExists)
				throw new FrameworkException ($"framework '{location}' is not a directory");
			if (location.Extension != ".framework")
				throw new FrameworkException ($"'{location}' is not a framework (the name must end in .framework)");
			return new Framework (location, null);
		}

		public FilePath HeadersDirectory => Location.Combine ("Headers");

		public FilePath UmbrellaHeaderFile => HeadersDirectory.Combine (UmbrellaHeaderName + ".h");

		public FilePath ModuleMapFile => Location.Combine ("Modules", "module.modulemap");

		// The folder holding the framework, as Clang's -F takes it.
		public FilePath ClangSearchDirectory => Location.ParentDirectory;

		/// <summary>
		/// Only a non-null result is cached, so a framework without an SDK rereads Info.plist on
		/// each access; an empty DTSDKName counts as none.
		/// </summary>
		public Sdk Sdk => sdk ??= PropertyList.ReadXml (Location.Combine ("Info.plist"))?.GetString ("DTSDKName") is { Length: > 0 } name
			? Application.GetSdkForTooling (name) : null;
	}
}
