/*
 * Implements the update command and the background update check that Entry uses. Both read a
 * tab-separated release list over HTTP and take the first valid line for a channel. The command
 * compares that release with the installed version, downloads the package to the temp directory
 * while hashing it with SHA1, checks the hash against the listed checksum, opens the package
 * installer and exits with the installer's code. CheckForUpdateAsync only returns a strictly newer
 * stable release, or null.
 */
using System;
using System.Net.Http;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.IO;

using Sharpie.Tooling;

namespace Sharpie {
	[Tool ("update", "Update to the latest release of Objective Sharpie", 106, false, false)]
	public class UpdateTool : BuiltinTool {
		/// <summary>
		/// Exposed through the CommonOptions override, so the channel option is parsed together
		/// with the common ones.
		/// </summary>
		readonly UpdateToolOptionSection options = new UpdateToolOptionSection ();

		public override CommonTool.CommonOptionSection CommonOptions {
			get { return options; }
		}

		protected override void Run ()
		{
			base.Run ();

			Console.WriteLine ("Current version: {0}", "3.5.76");
			Console.WriteLine ("Checking {0} channel for newer version ...", options.Channel);

			var installedVersion = new Version ("3.5.76");

			var release = GetLatestRelease (options.Channel);
			if (release == null) {
				Console.Error.WriteLine ("No releases found for '{0}' channel.", options.Channel);
				throw new Tool.ExitException (1);
			}

			// Equal or older releases count as up to date; only a strictly greater version starts
			// a download.
			if (installedVersion >= release.Version) {
				Console.WriteLine ("No updates available. You are already up-to-date at version {0}.", installedVersion);
			} else {
				Console.WriteLine ("Update available:");
				Console.WriteLine ("  Version:  {0}", release.Version);
				Console.WriteLine ("  SHA1:     {0}", release.CheckSum);
				Console.WriteLine ("  URL:      {0}", release.DownloadUri);
				Console.WriteLine ("Starting download ...");

				try {
					int lastProgress = -1;

					// The callback redraws only when the rounded percentage rises, so many small
					// chunks within the same percent print once. At current 0 it first prints the
					// size, for example 5,242,880 bytes as 5.00MB.
					var outputPath = Download (release, (current, total) => {
						double currentPercent = (double)current / total;
						int percent = (int)Math.Round (currentPercent * 100);

						if (percent > lastProgress) {
							if (current == 0)
								Console.WriteLine ("Downloading {0:0.00}MB ...", total / 1024.0 / 1024.0);

							lastProgress = percent;

							int width = Console.BufferWidth;
							if (width <= 0) width = 80;
							// Seven columns are held back for the brackets and the percentage
							// text.
							width -= 7;

							// Hashes fill the completed share and spaces pad the rest; at 50% with
							// width 73, 36 hashes are padded to 72 characters.
							var progressBar = string.Empty.PadRight ((int)(width * currentPercent), '#').PadRight ((int)(width - (1 - currentPercent)));
							Console.Write ("\r[{0}] {1,3:###0}% ", progressBar, percent);
						}
					}).Result;

					// Release checksums are lowercased when parsed and Download produces lowercase
					// hex, so letter case in the release list does not affect this comparison.
					if (outputPath.Item2 != release.CheckSum)
						throw new Tool.ExitException ("Unexpected checksum for download package. Aborting update.");

					Console.WriteLine ("Starting package installer ...");
					// Quotes in the path are escaped before the path is wrapped in quotes; -W
					// makes open wait for the installer, so WaitForExit lasts until the installer
					// closes.
					var proc = Process.Start ("open", "-W \"" + outputPath.Item1.Replace ("\"", "\\\"") + "\"");
					Console.WriteLine ("Waiting for installer to finish ...");
					proc.WaitForExit ();
					Console.WriteLine ("Installer has exited. Done.");

					// Even a successful install leaves through an ExitException that carries the
					// installer's exit code.
					throw new Tool.ExitException (proc.ExitCode);
				} catch {
					Console.WriteLine ();
					throw;
				} finally {
					Console.WriteLine ();
				}
			}
		}

		public class Release
		{
			public string Channel { get; set; }

			public Version Version { get; set; }
			public Uri DownloadUri { get; set; }
			public string CheckSum { get; set; }
		}

		/// <summary>
		/// Tab-separated text with one line per release: channel, version, download URL, SHA1.
		/// SHARPIE_RELEASE_URI, when set, points it elsewhere.
		/// </summary>
		static readonly Uri latestReleaseUri = new Uri (Environment.GetEnvironmentVariable ("SHARPIE_RELEASE_URI") ?? "https://downloads.vendor.example/objective-sharpie/latest-release");

		/// <summary>
		/// Always uses the stable channel. A release that is not strictly newer than the installed
		/// version yields null, and network errors fault the task.
		/// </summary>
		public static async Task<Release> CheckForUpdateAsync ()
		{
			var latestRelease = await GetLatestReleaseAsync ("stable");
			return latestRelease != null && Version.Parse ("3.5.76") < latestRelease.Version ? latestRelease : null;
		}

		static Release GetLatestRelease (string channel)
		{
			// Blocks on the asynchronous lookup for the synchronous Run.
			return GetLatestReleaseAsync (channel).Result;
		}

		static async Task<Release> GetLatestReleaseAsync (string channel)
		{
			using (var httpClient = new HttpClient ()) {
				using (var reader = new StreamReader (await httpClient.GetStreamAsync (latestReleaseUri))) {
					string line;
					while ((line = await reader.ReadLineAsync ()) != null) {
						try {
							var columns = line.Split ('\t');
							// The first line for the channel that parses wins. A line with missing
							// columns, a bad version or a bad URI throws inside the try, and the
							// scan moves on to the next line.
							if (columns [0] != channel) continue;

							return new Release {
								Channel = channel,
								Version = Version.Parse (columns [1]),
								DownloadUri = new Uri (columns [2].Trim ()),
								CheckSum = columns [3].Trim ().ToLowerInvariant ()
							};
						} catch {
							// Ignore malformed entries.
						}
					}
				}
			}

			// Reached when no line for the channel parsed, which includes an empty list.
			return null;
		}

		static async Task<Tuple<string, string>> Download (Release release, Action<ulong, ulong> progress)
		{
			using (var httpClient = new HttpClient ()) {
				var outputPath = Path.Combine (Path.GetTempPath (), Path.GetFileName (release.DownloadUri.LocalPath));
				var response = (await httpClient.GetAsync (release.DownloadUri, HttpCompletionOption.ResponseHeadersRead)).EnsureSuccessStatusCode ();
				// The Content-Length header supplies the progress total, and progress is reported
				// at zero before any bytes are read.
				var contentLength = (ulong)response.Content.Headers.ContentLength.Value;
				progress?.Invoke (0, contentLength);

				using (var stream = await response.Content.ReadAsStreamAsync ()) {
					// The file name comes from the last URL segment in the temp directory; the
					// file is created afresh, replacing any older file of the same name.
					using (var outputStream = File.Create (outputPath)) {
						using (var hash = SHA1.Create ()) {
							byte[] buffer = new byte [16 * 1024];

							ulong totalRead = 0;
							int read;
							while ((read = await stream.ReadAsync (buffer, 0, buffer.Length)) > 0) {
								totalRead += (ulong)read;
								await outputStream.WriteAsync (buffer, 0, read);
								// Each chunk is hashed as it is written, so the checksum covers
								// exactly the saved bytes without reading the file again.
								hash.TransformBlock (buffer, 0, read, buffer, 0);
								progress?.Invoke (totalRead, contentLength);
							}
							// A zero-length final block completes the hash after the last chunk.
							hash.TransformFinalBlock (buffer, 0, 0);

							var sb = new StringBuilder ();
							// Two lowercase hex digits per byte give the 40-character SHA1 string
							// that Run compares.
							for (int i = 0; i < hash.Hash.Length; ++i)
								sb.AppendFormat ("{0:x2}", hash.Hash [i]);

							return Tuple.Create (outputPath, sb.ToString ());
						}
					}
				}
			}
		}

		class UpdateToolOptionSection : CommonTool.CommonOptionSection {
			/// <summary>
			/// Defaults to the stable channel when the option is not given.
			/// </summary>
			[Option ('c', "channel", "CHANNEL", "Which update channel to use (default: stable)")]
			public string Channel { get; set; } = "stable";
		}
	}
}
