/*
 * State for restoring an existing user's master key. ExistingMasterKeyAsync builds
 * OrangeKeysCandidate here and adopts it only after the password decrypts the key; when decryption
 * fails, the candidate stays here without a key.
 */
namespace Zenvafen.MobileClient.Flows
{
    using Obvino.Models.Data;
    using Obvino.MobileApi.Models.ExistingUser;
    using Obvino.Proto.Crypto;
    using Zenvafen.MobileClient.Data;

    public class ExistingUserFlow
    {
        public string Domain;
        public string Password;
        public string QrCodeString;
        public QrBackupImage QrBackupImage;

        public GetParametersRequest GetParametersRequest;
        public GetParametersResponse GetParametersResponse;
        public GetEncryptedUserDataRequest GetEncryptedUserDataRequest;
        public GetEncryptedUserDataResponse GetEncryptedUserDataResponse;

        public OrangeKeys OrangeKeysCandidate;
    }
}
