// Stand-in for the relay tunnel library (FenleLio.Connector.Tunnel.Core): only what the connector calls.
// It asks the web site for the connection, listens on a local port and relays each accepted connection
// byte for byte to the connection's machine address.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using FenleLio.Connector.Tunnel.Core.Dto;
using Newtonsoft.Json.Linq;
using NLog;

namespace FenleLio.Connector.Tunnel.Core
{
    public interface ILocalPortSelector
    {
        int SelectLocalPort(int rangeStart);
    }

    public class TunnelConnectorSettings
    {
        public int PortsSelectionRangeStart { get; set; }
    }

    public class TunnelConnector
    {
        static readonly HttpClient Client = new HttpClient();
        readonly TunnelConnectorSettings _settings;
        readonly Logger _logger;
        readonly ILocalPortSelector _portSelector;

        TunnelConnector(TunnelConnectorSettings settings, LogFactory logFactory, ILocalPortSelector portSelector)
        {
            _settings = settings;
            _logger = logFactory.GetLogger(nameof(TunnelConnector));
            _portSelector = portSelector;
        }

        public static TunnelConnector CreateInstance(TunnelConnectorSettings settings, LogFactory logFactory, ILocalPortSelector portSelector)
        {
            return new TunnelConnector(settings, logFactory, portSelector);
        }

        public async Task<TunnelCreationResult> CreateTunnel(ConnectionRequest request)
        {
            var response = await Client.GetAsync($"https://{request.TgWebSiteDomain}/api/Connectors/GetConnection" +
                $"?connectionId={request.ConnectionId}&decryptionKey={Uri.EscapeDataString(request.DecryptionKey ?? string.Empty)}");
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new InvalidOperationException($"GetConnection answered {(int)response.StatusCode}: {body}");
            }

            var connection = JObject.Parse(body);
            var machineAddress = (string)connection["machineAddress"];
            var port = _portSelector.SelectLocalPort(_settings.PortsSelectionRangeStart);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _logger.Info($"Tunnel from 127.0.0.1:{port} to {machineAddress}");
            _ = RelayAsync(listener, machineAddress);

            return new TunnelCreationResult { LocalPort = port, ConnectionCredentials = connection.ToObject<ConnectionCredentials>() };
        }

        async Task RelayAsync(TcpListener listener, string machineAddress)
        {
            var separator = machineAddress.LastIndexOf(':');
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using (client)
                    using (var machine = new TcpClient())
                    {
                        try
                        {
                            await machine.ConnectAsync(machineAddress.Substring(0, separator), int.Parse(machineAddress.Substring(separator + 1)));
                        }
                        catch (SocketException exception)
                        {
                            _logger.Warn($"Machine {machineAddress} unreachable: {exception.Message}");
                            return;
                        }

                        await Task.WhenAny(client.GetStream().CopyToAsync(machine.GetStream()), machine.GetStream().CopyToAsync(client.GetStream()));
                    }
                });
            }
        }
    }
}
