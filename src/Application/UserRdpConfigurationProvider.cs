/*
 * Fetches a user's RDP session configuration from the site's Connectors API over HTTPS and falls
 * back to a default when the call fails.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NLog;
using EVDEFEN.Mac.Connector.Application.Enums;

namespace EVDEFEN.Mac.Connector.Application
{
    public class UserRdpConfigurationProvider
    {
        readonly string _tgWebSiteDomain;

        readonly HttpClient _client;
        readonly Logger _logger = LogManager.GetLogger(nameof(UserRdpConfigurationProvider));

        public UserRdpConfigurationProvider(string tgWebSiteDomain)
        {
            _client = new HttpClient();
            _tgWebSiteDomain = tgWebSiteDomain;
        }

        /// <summary>
        /// Any exception from the request, a non-success status or JSON parsing yields a FullScreen
        /// configuration, so callers never see the failure.
        /// </summary>
        public async Task<RdpConfiguration> ReceiveConfigurationForUserOrDefaultAsync(Guid userId)
        {
            try
            {
                return await ReceiveConfigurationForUserAsync(userId);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Receive configuration error");
                return new RdpConfiguration
                {
                    ScreenMode = ScreenMode.FullScreen
                };
            }
        }

        async Task<RdpConfiguration> ReceiveConfigurationForUserAsync(Guid userId)
        {
            _logger.Info("Create request");

            // The domain comes from the connection URL, and userId is written into the query in
            // the Guid's default hyphenated format.
            var request = new HttpRequestMessage(HttpMethod.Get, $"https://{_tgWebSiteDomain}/api/Connectors/GetRdpSessionConfiguration?userId={userId}");
            var response = await _client.SendAsync(request).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(await response.Content?.ReadAsStringAsync());
            }

            _logger.Info("Parse response");

            var jsonObject = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            // A success response without an "rdpConfiguration" property gives new
            // RdpConfiguration() with its own defaults, not the FullScreen fallback used on
            // errors.
            return jsonObject["rdpConfiguration"]?.ToObject<RdpConfiguration>() ?? new RdpConfiguration();
        }
    }
}
