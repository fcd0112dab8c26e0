/*
 * Logs a fixed error message, then shows a critical modal alert on the main thread through the
 * caller's InvokeOnMainThread.
 */
using AppKit;
using Foundation;
using NLog;

namespace EVDEFEN.Mac.Connector.Presentation
{
    public static class AlertsNotificationService
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(AlertsNotificationService));

        public static void AuthenticationFailed(NSObject caller)
        {
            Logger.Error("The login or password you entered is incorrect. Please try again");
            Notify("The login or password you entered is incorrect. Please try again", caller);
        }

        public static void GenericError(NSObject caller)
        {
            Logger.Error("Something went wrong. Please try again");
            // The alert text differs from the logged text only by its leading "Ooops."
            Notify("Ooops. Something went wrong. Please try again", caller);
        }

        private static void Notify(string message, NSObject caller)
        {
            // InvokeOnMainThread waits for the block to finish, so a background caller stays
            // blocked until the user dismisses the alert.
            caller.InvokeOnMainThread(() =>
            {
                var alert = new NSAlert
                {
                    AlertStyle = NSAlertStyle.Critical,
                    InformativeText = message
                };
                alert.RunModal();
            });
        }
    }
}
