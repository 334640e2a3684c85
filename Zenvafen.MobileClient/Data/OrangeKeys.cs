/*
 * Pairs the symmetric master key with its name; MobUtils saves and loads both.
 */
namespace Zenvafen.MobileClient.Data
{
    using Obvino.Proto.Crypto;

    public class OrangeKeys
    {
        public CryptoKey MasterKeySym { get; set; }

        public string KeyName { get; set; }
    }
}
