// Stand-in for the relay tunnel library's data objects (FenleLio.Connector.Tunnel.Core.Dto).
using System;

namespace FenleLio.Connector.Tunnel.Core.Dto
{
    public class ConnectionRequest
    {
        public Guid ConnectionId { get; set; }

        public string DecryptionKey { get; set; }

        public string TgWebSiteDomain { get; set; }
    }

    public class ConnectionCredentials
    {
        public Guid UserId { get; set; }

        public string Login { get; set; }

        public Guid MachineId { get; set; }
    }

    public class TunnelCreationResult
    {
        public int LocalPort { get; set; }

        public ConnectionCredentials ConnectionCredentials { get; set; }
    }
}
