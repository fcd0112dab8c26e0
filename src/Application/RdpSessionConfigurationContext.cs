namespace EVDEFEN.Mac.Connector.Application
{
    // What the session being started asks of its .rdp file beyond the user's configuration.
    public static class RdpSessionConfigurationContext
    {
        public static string PublishedAppName { get; private set; }

        // Puts the last link's context away, so that nothing of it reaches the next session.
        public static void Stash()
        {
            PublishedAppName = null;
        }

        public static void Init(string publishedAppName)
        {
            PublishedAppName = publishedAppName;
        }
    }
}
