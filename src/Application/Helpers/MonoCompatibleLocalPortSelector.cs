/*
 * Implements the tunnel library's port selector: it returns the first loopback TCP port, at or
 * above a start, that can be bound.
 */
using System;
using System.Net;
using System.Net.Sockets;
using FenleLio.Connector.Tunnel.Core;

namespace EVDEFEN.Mac.Connector.Application.Helpers
{
    // Finds a free port by binding it, as Mono on macOS lacks IPGlobalProperties.
    public class MonoCompatibleLocalPortSelector : ILocalPortSelector
    {
        public int SelectLocalPort(int rangeStart)
        {
            for (var port = rangeStart; port <= IPEndPoint.MaxPort; port++)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                    return port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    // This also runs after a successful Start, so the returned port is free again
                    // and the caller must bind it itself.
                    listener.Stop();
                }
            }

            // Reached when no port up to 65535 could be bound, or when rangeStart is already above
            // 65535.
            throw new InvalidOperationException($"No free local port from {rangeStart}");
        }
    }
}
