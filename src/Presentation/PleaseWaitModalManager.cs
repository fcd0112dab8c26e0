/*
 * Shows and closes a single wait window instantiated from the Main storyboard, keeping its
 * controller in a static field that both calls share.
 */
using AppKit;
using Foundation;

namespace EVDEFEN.Mac.Connector.Presentation
{
    public static class PleaseWaitModalManager
    {
        /// <summary>
        /// Each Show replaces this field, so Hide closes only the most recently shown window, and
        /// Hide must follow a Show.
        /// </summary>
        static NSWindowController pleaseWaitWindowController;

        public static void ShowPleaseWaitWindow(NSObject caller)
        {
            caller.InvokeOnMainThread(() =>
            {
                pleaseWaitWindowController = NSStoryboard
                    .FromName("Main", null)
                    .InstantiateControllerWithIdentifier("PleaseWaitWindowController") as NSWindowController;

                pleaseWaitWindowController.Window.Center();
                pleaseWaitWindowController.Window.MakeKeyAndOrderFront(caller);
                pleaseWaitWindowController.ShowWindow(caller);
            });
        }

        public static void HidePleaseWaitWindow(NSObject caller)
        {
            caller.InvokeOnMainThread(() =>
            {
                pleaseWaitWindowController.Close();
            });
        }
    }
}
