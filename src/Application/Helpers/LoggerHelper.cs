/*
 * Sets up NLog from code at start-up with a single file target, replacing whatever configuration
 * NLog had loaded before.
 */
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace EVDEFEN.Mac.Connector.Application.Helpers
{
    public static class LoggerHelper
    {
        // Info and above of every logger go to a daily file under logsRootPath.
        public static void SetupLogs(string logsRootPath)
        {
            var configuration = new LoggingConfiguration();
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(logsRootPath, "${shortdate}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}",
            };
            configuration.AddRule(LogLevel.Info, LogLevel.Fatal, file);
            // Assigning a new configuration replaces the earlier one and reconfigures loggers that
            // already exist.
            LogManager.Configuration = configuration;
        }
    }
}
