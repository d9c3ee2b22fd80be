/*
 * Exercises the background update check end to end. Each test writes builds of random bytes under
 * a temporary folder of its own and starts ReleaseServer over that folder on a free loopback port.
 * It then runs BackgroundUpdateHandler until it raises UpdateAvailable or a timeout passes.
 * Assertions compare the downloaded file byte for byte with the build and check the exact request
 * sequence the server logged. Serve clears the download folder shared by all tests, so any
 * leftover a test plants must be written after Serve.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Nordalix.AutoUpdate;
using Nordalix.AutoUpdate.Certificate;
using Nordalix.Stubs;
using Nordalix.Tests.Telavox;
using Xunit;

namespace Nordalix.Tests.AutoUpdate
{
	/// <summary>The update check as the add-in's Startup starts it, against the release server stand-in.</summary>
	public class AutoUpdateTests : IDisposable
	{
		private const string Product = "Nordalix.Telavox";
		private static readonly Version Current = new Version(1, 0, 0, 0);
		/// <summary>
		/// A fresh Guid per test instance keeps each test's builds apart; xUnit creates one
		/// instance per test and calls Dispose after it.
		/// </summary>
		private readonly string _builds = Path.Combine(Path.GetTempPath(), "nordalix-builds-" + Guid.NewGuid().ToString("N"));
		private readonly Random _random = new Random();
		private ReleaseServer _server;
		private string _root;

		public void Dispose()
		{
			// Null-conditional because some tests never call Serve; the shared download folder
			// under the temp path is not removed here but by the next Serve.
			_server?.Dispose();
			if (Directory.Exists(_builds))
				Directory.Delete(_builds, true);
		}

		[Fact]
		public void NewerBuildIsDownloadedByteForByteAndReported()
		{
			// 5,000,000 random bytes make the byte-for-byte match meaningful; the older build is
			// listed too but must not be chosen.
			var build = AddBuild("1.1.0.0", 5000000);
			AddBuild("1.0.0.0", 1000);
			Serve(true);

			var update = CheckForUpdate();

			Assert.Equal(new Version(1, 1, 0, 0), update.Release.Version);
			// The download lands in a folder under the temp path shared by all runs, named by the
			// version plus .exe.
			Assert.Equal(Path.Combine(Path.GetTempPath(), "Nordalix", "AutoUpdateRawDownload_", "1.1.0.0.exe"), update.Path);
			Assert.Equal(build, File.ReadAllBytes(update.Path));
		}

		[Fact]
		public void NothingIsDownloadedWithoutANewerBuild()
		{
			AddBuild("1.0.0.0", 1000);
			AddBuild("0.9.0.0", 1000);
			Serve(true);

			// Only a one-second wait, since no event is expected; the sole logged request is the
			// released-versions listing, so no HEAD or file GET followed.
			Assert.Null(CheckForUpdate(TimeSpan.FromSeconds(1)));
			Assert.Equal(new[] { "GET /api/v1/builds/Nordalix.Telavox/versions/?tag=released" }, _server.Requests);
		}

		[Fact]
		public void TheHighestOfSeveralNewerBuildsIsTaken()
		{
			AddBuild("1.2.0.0", 1000);
			// System.Version compares each part as a number, so 1.10 beats 1.9 and 1.2, where
			// string order would have picked 1.9.
			var build = AddBuild("1.10.0.0", 1000);
			AddBuild("1.9.0.0", 1000);
			Serve(true);

			var update = CheckForUpdate();

			Assert.Equal(new Version(1, 10, 0, 0), update.Release.Version);
			Assert.Equal(build, File.ReadAllBytes(update.Path));
		}

		[Fact]
		public void PartlyDownloadedBuildIsCompletedWithRangedRequests()
		{
			var build = AddBuild("1.1.0.0", 1500000);
			Serve(true);
			var path = Path.Combine(Path.GetTempPath(), "Nordalix", "AutoUpdateRawDownload_", "1.1.0.0.exe");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Written after Serve, which deletes the download folder; in the other order the
			// planted first 1,000,000 bytes would be gone before the check.
			File.WriteAllBytes(path, build.Take(1000000).ToArray());

			var update = CheckForUpdate();

			Assert.Equal(build, File.ReadAllBytes(update.Path));
			var file = "/api/v1/builds/Nordalix.Telavox/versions/1.1.0.0/file";
			// Skip(1) drops the listing GET. The range starts at the 1,000,000 bytes already on
			// disk and ends 4,194,304 bytes later, past the build's 1,500,000, yet the file still
			// ends up equal to the build.
			Assert.Equal(new[] { "HEAD " + file, "GET " + file + " bytes=1000000-5194304" }, _server.Requests.Skip(1));
		}

		[Fact]
		public void LeftOverLargerThanTheBuildIsReplacedByTheBuild()
		{
			var build = AddBuild("1.1.0.0", 100000);
			Serve(true);
			var path = Path.Combine(Path.GetTempPath(), "Nordalix", "AutoUpdateRawDownload_", "1.1.0.0.exe");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// 150,000 zero bytes, longer than the 100,000-byte build, so resuming from the
			// leftover's length cannot give the build; the file must still end up equal to it.
			File.WriteAllBytes(path, new byte[150000]);

			var update = CheckForUpdate();

			Assert.Equal(build, File.ReadAllBytes(update.Path));
		}

		[Fact]
		public void BuildOfUnknownLengthReplacesALeftOver()
		{
			var build = AddBuild("1.1.0.0", 100000);
			var path = Path.Combine(_builds, "download.exe");
			File.WriteAllBytes(path, new byte[1000]);
			// No ReleaseServer here: a bare HttpListener on a free port drives HttpDownload
			// directly.
			var url = "http://127.0.0.1:" + Loopback.FreePort() + "/file";
			using (var listener = new System.Net.HttpListener())
			{
				// HttpListener prefixes must end with a slash.
				listener.Prefixes.Add(url + "/");
				listener.Start();
				new Thread(() =>
				{
					// Every answer is sent chunked, so neither HEAD nor GET tells the length.
					for (var served = 0; served < 2; served++)
					{
						// Exactly two requests are answered, then the thread ends; Accept-Ranges
						// is offered although no length is ever sent.
						var response = listener.GetContext().Response;
						response.AddHeader("Accept-Ranges", "bytes");
						response.SendChunked = true;
						response.OutputStream.Write(build, 0, build.Length);
						response.Close();
					}
				}) { IsBackground = true }.Start();

				// The 1,000-byte leftover at path must not survive, since its length says nothing
				// about a build whose size is never told.
				new HttpDownload().Download(url, path, CancellationToken.None);
			}

			Assert.Equal(build, File.ReadAllBytes(path));
		}

		[Fact]
		public void ServerWithoutRangesGivesTheBuildInOnePlainGet()
		{
			var build = AddBuild("1.1.0.0", 100000);
			// Serve(false) runs the server without range support, so after the HEAD the file comes
			// in one GET with no range.
			Serve(false);

			var update = CheckForUpdate();

			Assert.Equal(build, File.ReadAllBytes(update.Path));
			var file = "/api/v1/builds/Nordalix.Telavox/versions/1.1.0.0/file";
			Assert.Equal(new[] { "HEAD " + file, "GET " + file }, _server.Requests.Skip(1));
		}

		[Fact]
		public void CertificateMadeHereIsNotValidEvenWithTheVendorsName()
		{
			var certificate = new X509Certificate2(Convert.FromBase64String(VendorNamedCertificate));

			Assert.Equal("CN=Example Software Vendor Ltd, O=Example Software Vendor Ltd, L=Exampleville, C=SE", certificate.Subject);
			// The certificate carries the vendor's subject, yet CertificateIsValid returns false,
			// so the check does not rest on the name alone.
			Assert.False(LimeCertificate.CertificateIsValid(certificate));
		}

		/// <summary>
		/// Self-signed here with the vendor's name: openssl req -x509 -newkey ec -pkeyopt ec_paramgen_curve:prime256v1
		/// -subj "/C=SE/L=Exampleville/O=Example Software Vendor Ltd/CN=Example Software Vendor Ltd" -outform DER.
		/// </summary>
		private const string VendorNamedCertificate =
			"MIICNzCCAd2gAwIBAgIUY4EuU9bgRVdDgQPD6rM/yF7z1OMwCgYIKoZIzj0EAwIwcDELMAkGA1UEBhMCU0UxFTATBgNVBAcM"
				+ "DEV4YW1wbGV2aWxsZTEkMCIGA1UECgwbRXhhbXBsZSBTb2Z0d2FyZSBWZW5kb3IgTHRkMSQwIgYDVQQDDBtFeGFtcGxlIFNv"
				+ "ZnR3YXJlIFZlbmRvciBMdGQwIBcNMjYxMjE4MTEwMDQ0WhgPMjEyNjExMjQxMTAwNDRaMHAxCzAJBgNVBAYTAlNFMRUwEwYD"
				+ "VQQHDAxFeGFtcGxldmlsbGUxJDAiBgNVBAoMG0V4YW1wbGUgU29mdHdhcmUgVmVuZG9yIEx0ZDEkMCIGA1UEAwwbRXhhbXBs"
				+ "ZSBTb2Z0d2FyZSBWZW5kb3IgTHRkMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEzULLDrE+BG3cK1s2rG4q/H75MfV91Hgf"
				+ "6FEPhk1yR7SNawjNrmo09x4gcjwyyP99FyYDM68BfPYpRs1nl5GprKNTMFEwHQYDVR0OBBYEFL3ensnkmzpHM1Wx2bOQw+rW"
				+ "fbr/MB8GA1UdIwQYMBaAFL3ensnkmzpHM1Wx2bOQw+rWfbr/MA8GA1UdEwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDSAAwRQIg"
				+ "bsIg7DfsZW4hPGwi/4stiymDKlqYAujgv4znv9+dMqECIQCyfeKKWy9Mouu3XZa/kj3GZHIeh1rEkKbKtGPQLAlNYw==";

		/// <summary>
		/// Lays out builds as _builds/Product/released/version/Product.exe, the tree Serve hands to
		/// ReleaseServer, and returns the random bytes for later comparison.
		/// </summary>
		private byte[] AddBuild(string version, int size)
		{
			var folder = Path.Combine(_builds, Product, "released", version);
			Directory.CreateDirectory(folder);
			var bytes = new byte[size];
			_random.NextBytes(bytes);
			File.WriteAllBytes(Path.Combine(folder, Product + ".exe"), bytes);
			return bytes;
		}

		private void Serve(bool ranges)
		{
			var port = Loopback.FreePort();
			_server = new ReleaseServer(port, _builds, ranges);
			_root = "http://127.0.0.1:" + port + "/";
			// Cleared so a download left by an earlier test cannot be taken for a partial file to
			// resume.
			var downloads = Path.Combine(Path.GetTempPath(), "Nordalix", "AutoUpdateRawDownload_");
			if (Directory.Exists(downloads))
				Directory.Delete(downloads, true);
		}

		/// <summary>Runs the check as Startup starts it, without the wait before downloading; null when no update came.</summary>
		private Update CheckForUpdate(TimeSpan? wait = null)
		{
			// TimeSpan.Zero drops the wait before downloading; Current is the version the check
			// compares against.
			var handler = new BackgroundUpdateHandler(_root, Product, null, Current, TimeSpan.Zero);
			Update update = null;
			using (var available = new ManualResetEventSlim())
			{
				// The handler raises this from its own thread; the handler both hands the Update
				// over and releases the wait.
				handler.UpdateAvailable += (sender, args) => { update = args.Update; available.Set(); };
				handler.Start();
				// The default wait is 20 seconds; on timeout update stays null, which callers read
				// as no update.
				available.Wait(wait ?? TimeSpan.FromSeconds(20));
				// Stop is called whether or not the event came.
				handler.Stop();
			}
			return update;
		}
	}
}
