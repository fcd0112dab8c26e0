/*
 * Handles URL-open Apple events. For each URL that carries a connectionId, it builds a relay
 * tunnel to a local port and starts the default RDP client against that port. Control passes from
 * HandleGetURLEvent on the main thread to ProcessConnectionRequest on a pool thread, and from
 * there to LaunchRdpConnection, which runs the client on another task. The tunnel result supplies
 * the user id used to fetch the RDP configuration, and also the port, login and machine id the
 * client needs, so the tunnel must exist before either step. Prompts, alerts and the wait window
 * are marshalled to the main thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AppKit;
using CoreServices;
using Foundation;
using NLog;
using ObjCRuntime;
using EVDEFEN.Mac.Connector.Application;
using EVDEFEN.Mac.Connector.Application.Helpers;
using EVDEFEN.Mac.Connector.Presentation;
using FenleLio.Connector.Tunnel.Core;
using FenleLio.Connector.Tunnel.Core.Dto;

namespace EVDEFEN.Mac.Connector
{
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        public const string APPLICATION_IDENTITY = "FenleLio";

        readonly Logger _logger;

        public AppDelegate()
        {
            NSAppleEventManager.SharedAppleEventManager.SetEventHandler(
                this,
                new Selector("handleGetURLEvent:withReplyEvent:"),
                AEEventClass.Internet, AEEventID.GetUrl);

            // Logs are written to <ApplicationData>/FenleLio/Logs. LoggerHelper is configured with
            // this path before _logger is fetched.
            var logsRootPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                APPLICATION_IDENTITY,
                "Logs");

            LoggerHelper.SetupLogs(logsRootPath);

            _logger = LogManager.GetLogger(nameof(AppDelegate));
        }

        #region Private Methods

        /// <summary>
        /// Called on the main thread for each GetUrl event. One try wraps the whole loop, so an
        /// exception on one item skips the items after it. Faults inside a started connection task
        /// are logged by that task's continuation instead.
        /// </summary>
        [Export("handleGetURLEvent:withReplyEvent:")]
        void HandleGetURLEvent(NSAppleEventDescriptor evt, NSAppleEventDescriptor replyEvent)
        {
            _logger.Info("Read startup arguments");

            try
            {
                // Apple event descriptor items are 1-based, so the loop runs from 1 to
                // NumberOfItems inclusive.
                for (nint i = 1; i <= evt.NumberOfItems; ++i)
                {
                    var urlItem = evt.DescriptorAtIndex(i);
                    // Items with no string value, or without "connectionId" in any letter case,
                    // are skipped, so other URLs opened in the app are ignored.
                    if (urlItem.StringValue == null || !urlItem.StringValue.Contains("connectionId", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    RdpSessionConfigurationContext.Stash();

                    var connectionParameters = RdpConnectionParameters.FromUriQuery(
                        urlItem.StringValue.Substring(urlItem.StringValue.LastIndexOf('/') + 1));

                    _logger.Info("Initiate RDP connection");

                    // The task is not awaited, so the handler returns at once. The continuation
                    // runs only if the task faults, and it logs the exception.
                    ProcessConnectionRequest(connectionParameters).ContinueWith(
                        task => _logger.Error(task.Exception),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Runs on a pool thread so the blocking wait in EnsureRdpClientInstalled and the awaits
        /// below never hold the main thread. The steps run in order: client check, context Init,
        /// tunnel, configuration (which needs the tunnel's UserId), then launch. Any exception ends
        /// the task before the launch.
        /// </summary>
        Task ProcessConnectionRequest(RdpConnectionParameters connectionParameters)
        {
            return Task.Run(async () =>
            {
                if (EnsureRdpClientInstalled())
                {
                    RdpSessionConfigurationContext.Init(connectionParameters.PublishedAppName);

                    const int portsRangeBottomThreshold = 43000;

                    // Local ports are chosen from 43000 upward through
                    // MonoCompatibleLocalPortSelector, and the connector logs through NLog's
                    // LogFactory.
                    var tunnelConnector = TunnelConnector.CreateInstance(
                        // set default port range start so we don't clash with RDP client internal allocation
                        new TunnelConnectorSettings
                        {
                            PortsSelectionRangeStart = portsRangeBottomThreshold,
                        },
                        LogManager.LogFactory,
                        // on top of all do our extended port selector
                        new MonoCompatibleLocalPortSelector());

                    _logger.Info("Create relay tunnel");

                    var tunnelCreationResult = await tunnelConnector.CreateTunnel(
                        new ConnectionRequest
                        {
                            ConnectionId = connectionParameters.ConnectionId,
                            DecryptionKey = connectionParameters.DecryptionKey,
                            TgWebSiteDomain = connectionParameters.WebSiteHost
                        });

                    _logger.Info("Get rdp configuration");

                    // A failed configuration fetch doesn't stop the launch, because the provider
                    // returns a fallback configuration instead.
                    var configuration = await new UserRdpConfigurationProvider(
                        connectionParameters.WebSiteHost).ReceiveConfigurationForUserOrDefaultAsync(
                        tunnelCreationResult.ConnectionCredentials.UserId);

                    LaunchRdpConnection(tunnelCreationResult, configuration);
                }
                else
                {
                    _logger.Warn("RDP connection declined by user");
                }
            });
        }

        /// <summary>
        /// Returns true when the system has a default handler for the rdp URL scheme. Otherwise it
        /// shows the install prompt on the main thread, blocks this pool thread until the alert
        /// closes, and returns false whichever button was pressed. The current request then ends,
        /// and nothing retries it.
        /// </summary>
        bool EnsureRdpClientInstalled()
        {
            _logger.Info("Check if RDP client is installed");

            if (LaunchServices.GetDefaultHandlerForUrlScheme("rdp") == null)
            {
                var alertClosed = new System.Threading.AutoResetEvent(false);

                NSApplication.SharedApplication.InvokeOnMainThread(() =>
                {
                    _logger.Info("Prompt to install Microsoft RDP client");

                    var alert = new NSAlert
                    {
                        AlertStyle = NSAlertStyle.Critical,
                        InformativeText = "We were unable to detect a Remote Desktop Services client already installed. " +
                                          "Please download the Microsoft Remote Desktop Connection client from the " +
                                          "app store. Our Connector requires this to be able to launch it and establish a remote connection.",
                        MessageText = "Software Required for Remote Sessions",
                    };

                    alert.AddButton("Cancel");
                    alert.AddButton("Install Microsoft RDP Client");

                    // RunModal returns 1000 for the first added button and 1001 for the second, so
                    // 1001 is "Install Microsoft RDP Client" and Cancel falls through.
                    if (alert.RunModal() == 1001) // install RDP Client
                    {
                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("macappstore://itunes.apple.com/us/app/microsoft-remote-desktop/id1295203466"));
                    }

                    alertClosed.Set();
                });

                alertClosed.WaitOne();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the wait window, then runs the blocking launch on a separate task. The
        /// continuation reports unexpected exceptions and closes the wait window for every outcome,
        /// including Success.
        /// </summary>
        void LaunchRdpConnection(
            TunnelCreationResult connectionDetails,
            RdpConfiguration rdpConfiguration)
        {
            _logger.Info("Launch RDP client");

            var caller = this;
            PleaseWaitModalManager.ShowPleaseWaitWindow(caller);

            Task.Factory.StartNew(() =>
            {
                var processManager = new RdpProcessManager();

                var launchResult = processManager.LaunchNewSession(
                    connectionDetails.LocalPort,
                    connectionDetails.ConnectionCredentials.Login,
                    connectionDetails.ConnectionCredentials.MachineId,
                    rdpConfiguration);

                if (launchResult == RdpLaunchResult.AuthenticationError)
                {
                    AlertsNotificationService.AuthenticationFailed(caller);
                }

                if (launchResult == RdpLaunchResult.Failed)
                {
                    _logger.Error("Launch RDP client failed");

                    AlertsNotificationService.GenericError(caller);
                }
            })
            .ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    _logger.Error(task.Exception, "Launch RDP client failed");

                    AlertsNotificationService.GenericError(caller);
                }

                // Notify waits for the main-thread block, so this runs only after any error alert
                // above has been dismissed.
                PleaseWaitModalManager.HidePleaseWaitWindow(caller);
            });
        }

        #endregion
    }
}
