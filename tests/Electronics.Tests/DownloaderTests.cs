/*
 * Runs an UpdateServer on a loopback port over a new folder holding the release zip. The tests
 * check that Downloader reports the zip's last write time as the release date and copies the zip
 * byte for byte to FullPath. With a mismatched token, Downloader removes an existing download and
 * returns DateTime.MinValue. Each server is disposed through using.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Peltania.Electronics.Stubs;
using Xunit;

namespace Peltania.Electronics.Tests
{
    /// <summary>
    /// The update check and download against the loopback stand-in of the update server.
    /// </summary>
    public class DownloaderTests
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; the listener is stopped straight away so
        /// UpdateServer can bind that port.
        /// </summary>
        private static UpdateServer Serve(string folder, string token = "YOUR_PRIVATE_TOKEN")
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new UpdateServer(folder, port, token);
        }

        [Fact]
        public void UpdateCheckReturnsTheServedReleaseDate()
        {
            string folder = TestSetup.NewFolder();
            var released = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            File.WriteAllBytes(Path.Combine(folder, "artifacts.zip"), new byte[] { 80, 75, 5, 6 });
            // The server reports this UTC write time as the release date.
            File.SetLastWriteTimeUtc(Path.Combine(folder, "artifacts.zip"), released);
            using (var server = Serve(folder))
            {
                Assert.Equal(released, new Downloader { BaseUrl = server.BaseUrl }.GetLatestReleaseDate());
            }
        }

        [Fact]
        public async Task DownloadWritesTheServedZipToFullPath()
        {
            string folder = TestSetup.NewFolder();
            var zip = new byte[100000];
            // A fixed seed gives the same 100000 bytes on every run.
            new Random(6).NextBytes(zip);
            File.WriteAllBytes(Path.Combine(folder, "artifacts.zip"), zip);
            using (var server = Serve(folder))
            {
                var downloader = new Downloader { BaseUrl = server.BaseUrl };
                await downloader.Download();
                Assert.Equal(zip, File.ReadAllBytes(downloader.FullPath));
                // The file at FullPath is deleted so later tests start without it.
                File.Delete(downloader.FullPath);
            }
        }

        [Fact]
        public async Task WrongTokenLeavesNoFileAndNoDate()
        {
            string folder = TestSetup.NewFolder();
            File.WriteAllBytes(Path.Combine(folder, "artifacts.zip"), new byte[] { 80, 75, 5, 6 });
            // A server token other than the default used by the passing tests makes both requests
            // fail.
            using (var server = Serve(folder, "another token"))
            {
                var downloader = new Downloader { BaseUrl = server.BaseUrl };
                // A file already at FullPath must be gone after the rejected download.
                File.WriteAllText(downloader.FullPath, "an older download");
                await downloader.Download();
                Assert.False(File.Exists(downloader.FullPath));
                Assert.Equal(DateTime.MinValue, downloader.GetLatestReleaseDate());
            }
        }
    }
}
