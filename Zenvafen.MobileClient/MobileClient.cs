/*
 * API client that overrides the base client's default port with 5001.
 */
namespace Zenvafen.MobileClient
{
    using Obvino.Client.Core;

    public class MobileClient : ApiClient
    {
        public override string DefaultPort() => "5001";
    }
}
