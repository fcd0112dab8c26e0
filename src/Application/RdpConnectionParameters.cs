/*
 * Holds what a connector link carries and fills it from the link's query string, one name=value
 * pair at a time.
 */
using System;

namespace EVDEFEN.Mac.Connector.Application
{
    public class RdpConnectionParameters
    {
        public Guid ConnectionId { get; set; }

        public string DecryptionKey { get; set; }

        public string WebSiteHost { get; set; }

        public string PublishedAppName { get; set; }

        // Reads the link's query ("?connectionId=..&decryptionKey=..&webSiteHost=..&publishedAppName=..").
        public static RdpConnectionParameters FromUriQuery(string query)
        {
            var parameters = new RdpConnectionParameters();
            // All leading '?' are trimmed and empty pairs such as those in "a=1&&b=2" are dropped,
            // so an empty query gives an object with every property at its default.
            foreach (var pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var nameAndValue = pair.Split('=', 2);
                // Splitting into at most two parts keeps any '=' inside the value. A name with no
                // '=' gets an empty value.
                var value = nameAndValue.Length > 1 ? Uri.UnescapeDataString(nameAndValue[1]) : string.Empty;
                // Names match in any letter case. Unknown names are skipped, and a repeated name
                // overwrites the earlier value.
                switch (nameAndValue[0].ToLowerInvariant())
                {
                    case "connectionid":
                        // Throws a FormatException when the id is empty or is not a GUID.
                        parameters.ConnectionId = Guid.Parse(value);
                        break;
                    case "decryptionkey":
                        parameters.DecryptionKey = value;
                        break;
                    case "websitehost":
                        parameters.WebSiteHost = value;
                        break;
                    case "publishedappname":
                        parameters.PublishedAppName = value;
                        break;
                }
            }

            return parameters;
        }
    }
}
