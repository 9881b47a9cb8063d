/*
 * Runs sharpie's pod and update commands as child processes inside a temporary home folder. The
 * update test serves a release list and a package from a local python3 http.server, points
 * SHARPIE_RELEASE_URI at that list, and stops the server in finally.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Xunit;
using static Sharpie.Tests.SharpieProcess;

namespace Sharpie.Tests {
	public class PodAndUpdateTests {
		readonly string home = TempDir ();

		[Fact]
		public void PodInitThenBindBindsEachFramework ()
		{
			var env = new Dictionary<string, string> { ["HOME"] = home };
			// "Toolkit/Extras" names a subspec of the Toolkit pod; init writes the Podfile into
			// the p folder.
			var (code, stdout, _) = Run (home, env, "pod", "-d", "p", "init", "iphoneos", "Greeter", "Toolkit/Extras");
			Assert.Equal (0, code);
			Assert.Contains ("pod 'Toolkit/Extras', '2.1.0'", File.ReadAllText (Path.Combine (home, "p", "Podfile")));

			Assert.Equal (0, Run (home, env, "pod", "-d", "p", "bind", "-n", "Pods.Bound", "-xcodeproj-config", "Debug").Code);
			Assert.Contains ("namespace Pods.Bound", File.ReadAllText (Path.Combine (home, "p", "Binding", "Toolkit_ApiDefinitions.cs")));
			Assert.True (File.Exists (Path.Combine (home, "p", "Binding", "Greeter.framework", "Headers", "Greeter.h")));

			(code, stdout, _) = Run (home, env, "pod", "-d", "q", "init", "iphoneos", "Nope", "Toolkit/Bogus");
			Assert.Equal (1, code);
			Assert.Contains ("Could not find CocoaPod Nope", stdout);
			Assert.Contains ("subspec Bogus does not exist for CocoaPod Toolkit", stdout);
		}

		[Fact]
		public void UpdateDownloadsChecksAndOpensTheNewerPackage ()
		{
			File.WriteAllText (Path.Combine (home, "sharpie.pkg"), "package");
			// The checksum is the lower-case hex SHA-1 of the package file's bytes, the form the
			// release list carries.
			var sha1 = System.Convert.ToHexString (SHA1.HashData (File.ReadAllBytes (Path.Combine (home, "sharpie.pkg")))).ToLowerInvariant ();

			// Port 0 makes the OS pick a free port; the listener is stopped at once so that the
			// server can bind the same port.
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop ();
			var url = $"http://localhost:{port}/";
			// Tab-separated lines of channel, version, package URL and SHA-1. Stable carries
			// 3.5.76, the version ProgramTests expects from -version, so no update is found; beta
			// is newer; bad's checksum "0000" cannot match.
			File.WriteAllText (Path.Combine (home, "latest-release"), $"stable\t3.5.76\t{url}sharpie.pkg\t{sha1}\nbeta\t3.6.0\t{url}sharpie.pkg\t{sha1}\nbad\t3.7.0\t{url}sharpie.pkg\t0000\n");

			using (var server = Process.Start (new ProcessStartInfo ("python3", $"-m http.server {port} --bind 127.0.0.1 --directory {home}") { RedirectStandardError = true })) {
				try {
					var env = new Dictionary<string, string> { ["SHARPIE_RELEASE_URI"] = url + "latest-release" };
					// the first runs may come before the server listens
					var stdout = string.Empty;
					// Retries up to 50 times, 200 ms apart, about 10 seconds in all, until the
					// server answers.
					for (var i = 0; i < 50 && !stdout.Contains ("No updates available."); i++, System.Threading.Thread.Sleep (200))
						stdout = Run (home, env, "update").Out;
					Assert.Contains ("No updates available.", stdout);

					var (code, output, _) = Run (home, env, "update", "-channel", "beta");
					Assert.Equal (0, code);
					// The update ends by running open -W on an absolute path to the downloaded
					// package.
					Assert.Contains ("open -W /", output);
					Assert.Contains ("Installer has exited. Done.", output);

					(code, _, var stderr) = Run (home, env, "update", "-channel", "bad");
					Assert.Equal (1, code);
					Assert.Contains ("Unexpected checksum", stderr);
					Assert.Contains ("No releases found for 'nosuch'", Run (home, env, "update", "-c", "nosuch").Err);
				} finally {
					server.Kill ();
				}
			}
		}
	}
}
