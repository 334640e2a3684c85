/*
 * Holds the base64 encrypted master key text that BackupMasterKeyAsync produces.
 */
namespace Zenvafen.MobileClient.Flows
{
    public class BackupFlow
    {
        public string QrCodeString;
    }
}
