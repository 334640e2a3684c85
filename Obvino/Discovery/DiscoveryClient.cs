// Client of the discovery service: a domain's Zenvafen configuration; its address is ZENVAFEN_DISCOVERY_URL or BaseUrl.
namespace Zenvafen.Discovery.Client
{
    using System;
    using System.Threading.Tasks;
    using Obvino.Client.Core;
    using Obvino.Models.Http;
    using Obvino.Proto.Discovery;

    public class DiscoveryClient : ApiClient
    {
        public static DiscoveryClient Instance { get; } = new DiscoveryClient(Environment.GetEnvironmentVariable("ZENVAFEN_DISCOVERY_URL"));

        public DiscoveryClient(string baseUrl) : base(baseUrl)
        {
        }

        public Task<HttpResponseModel<ObvinoConfiguration>> GetDomainZenvafenConfigurationAsync(string domain) =>
            HttpGetAsync<ObvinoConfiguration>("api/Discovery/ZenvafenConfiguration/" + Uri.EscapeDataString(domain), null);
    }
}
