/*
 * Writes an .rdp file for the session and starts the system's default rdp handler with that file
 * as its argument. It judges success from the client's standard error output, then checks that the
 * client is still running 5 s later.
 */
using System;
using System.Diagnostics;
using System.Threading;
using NLog;
using EVDEFEN.Mac.Connector.Application.Enums;

namespace EVDEFEN.Mac.Connector.Application
{
    public class RdpProcessManager
    {
        readonly Logger _logger = LogManager.GetLogger(nameof(RdpProcessManager));

        public RdpLaunchResult LaunchNewSession(int port, string login, Guid machineId, RdpConfiguration rdpConfiguration)
        {
            _logger.Info("Prepare .rdp file");
            var rdpFilePath = RdpFileBuilder.PrepareRdpFile(port, machineId.ToString(), login, rdpConfiguration);
            _logger.Info($".rdp file created {rdpFilePath}");

            // Disposing the Process at method end releases only the managed handle; the client
            // itself keeps running.
            using var activeConnectionProcess = new Process();
            activeConnectionProcess.StartInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Normal,
                FileName = CoreServices.LaunchServices.GetDefaultHandlerForUrlScheme("rdp"),
                Arguments = rdpFilePath,
                RedirectStandardError = true,
            };

            _logger.Info("Start process");

            activeConnectionProcess.Start();

            var connectionSucceeded = false;

            string errorMessage;
            do
            {
                errorMessage = activeConnectionProcess.StandardError.ReadLine();
                if (errorMessage != null && errorMessage.Contains("connected to 127.0.0.1"))
                {
                    connectionSucceeded = true;
                    break;
                }
            } while (errorMessage != null);

            if (!connectionSucceeded)
            {
                return RdpLaunchResult.Failed;
            }

            // A client that connects but exits within these 5 s still counts as Failed.
            Thread.Sleep(5000);

            if (activeConnectionProcess.HasExited)
            {
                return RdpLaunchResult.Failed;
            }

            return RdpLaunchResult.Success;
        }
    }
}
