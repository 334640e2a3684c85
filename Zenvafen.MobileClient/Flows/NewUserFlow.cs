/*
 * Holds a freshly generated master key, its password-encrypted copy and its name, all filled in by
 * NewMasterKeyAsync.
 */
namespace Zenvafen.MobileClient.Flows
{
    using Obvino.Proto.Crypto;
    using Zenvafen.MobileClient.Data;

    public class NewUserFlow
    {
        public CryptoKey MasterKeySym;
        public PasswordEncryptedBytes PasswordEncryptedMasterKey;
        public string KeyName;
        public OrangeKeys OrangeKeysCandidate;
    }
}
