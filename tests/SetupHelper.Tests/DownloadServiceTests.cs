/*
 * Drives DownloadService against an HttpListener on a free loopback port. The listener answers
 * /downloads/<relative path> with the text "installer <relative path>" and anything else with 404.
 * The constructor points the DownloadBaseUrl setting at this server, and Dispose closes the
 * listener and reloads the settings. xUnit creates a new class instance for each test, so every
 * test gets its own listener. InstallRequirements, however, is one static list shared by all
 * tests, which is why the constructor clears each LocalFilePath.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SetupHelper.InstallRequirements;
using SetupHelper.Properties;
using SetupHelper.Service;
using SetupHelper.Service.Download;
using Xunit;

namespace SetupHelper.Tests
{
    public class DownloadServiceTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public DownloadServiceTests()
        {
            var port = FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            // Serve loops in the background until the listener is closed in Dispose.
            Task.Run(Serve);
            Settings.Default["DownloadBaseUrl"] = $"http://127.0.0.1:{port}/downloads";
            foreach (var requirement in InstallerService.InstallRequirements)
            {
                // Clears paths left by FindInstallRequirements or by earlier tests on the shared
                // requirement objects.
                requirement.LocalFilePath = null;
            }
        }

        /// <summary>
        /// Serve reads this on its own task for every request.
        /// </summary>
        public bool Serves404 { get; set; }

        public void Dispose()
        {
            _listener.Close();
            Settings.Default.Reload();
        }

        [Fact]
        public async Task DownloadsEachRequirementToTempWithProgress()
        {
            var requirements = InstallerService.InstallRequirements;
            var progress = new ProgressRecorder();
            // This holds only if the machine running the tests counts all three requirements as
            // missing or forced, since FindInstallRequirements drops the rest.
            Assert.Equal(new[] { typeof(DotNetVersion), typeof(VcRedistributable2015), typeof(WebView) }, requirements.Select(r => r.GetType()));

            Assert.True(await DownloadService.DownloadAllInstallRequirementsAsync(CancellationToken.None, progress));

            foreach (var requirement in requirements)
            {
                // Each file must land in the temp folder under FileName, with the body served for
                // its RelativeFilePath. This shows the URL is the base URL plus the relative path.
                Assert.Equal(Path.Combine(Path.GetTempPath(), requirement.FileName), requirement.LocalFilePath);
                Assert.Equal(Body(requirement.RelativeFilePath), File.ReadAllText(requirement.LocalFilePath));
            }
            // Ranks are 1-based; with three requirements the ranks are 1, 2, 3.
            var ranks = Enumerable.Range(1, requirements.Count);
            Assert.All(progress.Reports, p => Assert.Equal(requirements.Count, p.Total));
            // Distinct allows a rank to report 100 more than once, but every rank must reach 100
            // and all reports must carry the same Total.
            Assert.Equal(ranks, progress.Reports.Where(p => p.Percentage == 100).Select(p => p.Rank).Distinct());
        }

        [Fact]
        public async Task CopiesAnInstallerShippedBesideTheSetupProgram()
        {
            var requirement = InstallerService.InstallRequirements.First();
            var entryFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // Mirrors RelativeFilePath beside the test host's entry assembly. The cleanup below
            // assumes that path starts with the prereq folder.
            var shipped = Path.Combine(entryFolder, requirement.RelativeFilePath);
            Directory.CreateDirectory(Path.GetDirectoryName(shipped));
            File.WriteAllText(shipped, "shipped");
            try
            {
                // Called after the file exists, so the requirement can find the shipped copy. The
                // "shipped" content then proves no download replaced it.
                requirement.SetLocalFilePath();

                Assert.True(await DownloadService.DownloadAllInstallRequirementsAsync());

                Assert.Equal("shipped", File.ReadAllText(requirement.LocalFilePath));
            }
            finally
            {
                Directory.Delete(Path.Combine(entryFolder, "prereq"), true);
            }
        }

        [Fact]
        public async Task NotFoundFailsAndLeavesNoFile()
        {
            var requirement = InstallerService.InstallRequirements.First();
            var destination = Path.Combine(Path.GetTempPath(), requirement.FileName);
            // Removes any copy left by an earlier test, so the File.Exists check below means
            // something.
            File.Delete(destination);
            Serves404 = true;

            Assert.False(await DownloadService.DownloadAllInstallRequirementsAsync());

            Assert.False(File.Exists(destination));
            // Still null from the constructor: a failed download sets no path.
            Assert.Null(requirement.LocalFilePath);
        }

        [Fact]
        public async Task CancelledTokenFails()
        {
            // An already cancelled token must give false rather than an exception.
            Assert.False(await DownloadService.DownloadAllInstallRequirementsAsync(new CancellationToken(true)));
        }

        private static string Body(string relativeFilePath) => "installer " + relativeFilePath;

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the probe is stopped so that HttpListener can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                const string prefix = "/downloads/";
                var path = context.Request.Url.AbsolutePath;
                if (Serves404 || !path.StartsWith(prefix))
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    var body = Encoding.UTF8.GetBytes(Body(path.Substring(prefix.Length)));
                    // The length is set before writing so the client can read exactly this many
                    // bytes.
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }
    }
}
