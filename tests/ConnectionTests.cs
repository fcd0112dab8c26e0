/*
 * Covers the connection pieces one at a time: parsing a link's query, writing the RDP file, the
 * fallback configuration when the website cannot be reached, picking a free local port, log file
 * setup, and launching the client process. Test parallelization is switched off for the whole
 * assembly, because these tests change process-wide state: environment variables, Console, the
 * static RdpSessionConfigurationContext and the NLog configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EVDEFEN.Mac.Connector.Application;
using EVDEFEN.Mac.Connector.Application.Enums;
using EVDEFEN.Mac.Connector.Application.Helpers;
using NLog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVDEFEN.Mac.Connector.Tests
{
    public class ConnectionTests
    {
        const string ConnectionId = "6f1c2a34-0d5e-4b8a-9c71-2e3f4a5b6c7d";

        [Fact]
        public void FromUriQueryReadsTheLinkParameters()
        {
            // Keys arrive in mixed case and values are percent-encoded, so the parser must match
            // names case-insensitively and decode values: %2B gives +, %3D gives = and %20 gives a
            // space.
            var parameters = RdpConnectionParameters.FromUriQuery(
                $"?ConnectionID={ConnectionId}&decryptionKey=a%2Bb%3D&WEBSITEHOST=localhost:5443&publishedAppName=My%20App");

            Assert.Equal(Guid.Parse(ConnectionId), parameters.ConnectionId);
            Assert.Equal("a+b=", parameters.DecryptionKey);
            Assert.Equal("localhost:5443", parameters.WebSiteHost);
            Assert.Equal("My App", parameters.PublishedAppName);
            // A query without a leading question mark parses the same way.
            Assert.Equal(Guid.Parse(ConnectionId), RdpConnectionParameters.FromUriQuery($"connectionId={ConnectionId}").ConnectionId);
            Assert.Throws<FormatException>(() => RdpConnectionParameters.FromUriQuery("connectionId=not-a-guid"));
        }

        [Fact]
        public void RdpFileHoldsTheConfigurationAndOnlyThisLinksPublishedApp()
        {
            // Init("Excel") sets the published app that the builder then writes into the
            // remote-application lines.
            RdpSessionConfigurationContext.Stash();
            RdpSessionConfigurationContext.Init("Excel");
            var remoteApp = File.ReadAllLines(RdpFileBuilder.PrepareRdpFile(43000, Guid.NewGuid().ToString(), "alice", new RdpConfiguration
            {
                Dimension = Dimension.x1280x1024,
                Quality = Quality.High,
                KeyboardHook = KeyboardHook.InFullScreenModeOnly,
                IsHighQualityFonts = true,
                IsSharedCameras = true,
                SharedDrives = "Data",
                SharedAudio = SharedAudio.DoNotPlay,
                RedirectedVideoCompression = RedirectedVideoCompression.Low,
            }));

            // Subset requires every expected line to appear in the file. For example, x1280x1024
            // gives width 1280, height 1024 and screen mode 1, KeyboardHook.InFullScreenModeOnly
            // gives 2, SharedAudio.DoNotPlay gives audiomode 2, and shared cameras give "*".
            Assert.Subset(remoteApp.ToHashSet(), new HashSet<string>
            {
                "full address:s:127.0.0.1:43000", "username:s:alice", "screen mode id:i:1", "desktopwidth:i:1280",
                "desktopheight:i:1024", "session bpp:i:24", "keyboardhook:i:2", "allow font smoothing:i:1",
                "disable wallpaper:i:0", "camerastoredirect:s:*", "devicestoredirect:s:", "drivestoredirect:s:Data",
                "audiomode:i:2", "redirected video capture encoding quality:i:2", "remoteapplicationmode:i:1",
                "remoteapplicationprogram:s:||Excel", "remoteapplicationname:s:Excel",
            });

            RdpSessionConfigurationContext.Stash();
            // A null app name means a full desktop session, so the file must carry no
            // remoteapplication lines.
            RdpSessionConfigurationContext.Init(null);
            var desktop = File.ReadAllLines(RdpFileBuilder.PrepareRdpFile(43000, Guid.NewGuid().ToString(), "alice", new RdpConfiguration
            {
                ScreenMode = ScreenMode.FullScreen,
                DesktopWidth = 1600,
                DesktopHeight = 900,
            }));

            // FullScreen maps to screen mode id 2, and the explicit 1600x900 is written as given.
            Assert.Subset(desktop.ToHashSet(), new HashSet<string> { "screen mode id:i:2", "desktopwidth:i:1600", "desktopheight:i:900" });
            Assert.DoesNotContain(desktop, line => line.StartsWith("remoteapplication"));
        }

        [Fact]
        public async Task UnreachableWebSiteGivesTheFullScreenFallback()
        {
            // Port 1 on localhost is not expected to answer; the provider must return a default
            // configuration instead of throwing.
            var configuration = await new UserRdpConfigurationProvider("localhost:1").ReceiveConfigurationForUserOrDefaultAsync(Guid.NewGuid());

            Assert.Equal(ScreenMode.FullScreen, configuration.ScreenMode);
        }

        [Fact]
        public void PortSelectorPassesOverAPortInUseAndReleasesItsChoice()
        {
            // Port 0 lets the operating system pick a free port, which the listener then holds
            // busy.
            var busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            var busyPort = ((IPEndPoint)busy.LocalEndpoint).Port;

            var selected = new MonoCompatibleLocalPortSelector().SelectLocalPort(busyPort);
            busy.Stop();

            // Starting from the busy port, the selector must move past it to a higher one.
            Assert.True(selected > busyPort);
            // Binding the chosen port proves the selector did not keep it open.
            var again = new TcpListener(IPAddress.Loopback, selected);
            again.Start();
            again.Stop();
        }

        [Fact]
        public void LogsGoToADailyFileUnderTheRoot()
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            LoggerHelper.SetupLogs(root);
            var logger = LogManager.GetLogger("Test");

            logger.Debug("not kept");
            logger.Info("kept");
            // Flush pushes pending entries to disk before the file is read.
            LogManager.Flush();

            // Logs land in a file named after today's date, such as 2024-05-01.log, directly under
            // the root.
            var log = File.ReadAllText(Path.Combine(root, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Contains("INFO Test kept", log);
            Assert.DoesNotContain("not kept", log);
        }

        [Theory]
        [InlineData(true, RdpLaunchResult.Success)]
        [InlineData(false, RdpLaunchResult.Failed)]
        public async Task RdpClientSessionIsUpOnlyWhileTheFarEndHoldsIt(bool holdSession, RdpLaunchResult expected)
        {
            // Points the launcher at the rdp-client program four directories above the test output
            // folder.
            Environment.SetEnvironmentVariable("URL_HANDLER_RDP", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/rdp-client")));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepting starts before the launch, so the client's connection is caught.
            var accepted = listener.AcceptTcpClientAsync();
            if (!holdSession)
            {
                // Closing the accepted connection at once means the far end drops the session,
                // which must yield Failed. Holding it open until after the result must yield
                // Success.
                _ = accepted.ContinueWith(session => session.Result.Dispose());
            }

            var result = new RdpProcessManager().LaunchNewSession(((IPEndPoint)listener.LocalEndpoint).Port, "alice", Guid.NewGuid(), new RdpConfiguration());
            (await accepted).Dispose();
            listener.Stop();

            Assert.Equal(expected, result);
        }
    }
}
