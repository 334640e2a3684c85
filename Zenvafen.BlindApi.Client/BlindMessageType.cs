/*
 * String tags stored in TypedMessage.MessageType. They tell payloads, asymmetric-encrypted
 * wrappers, key-switch messages and pairing control messages apart, and MsgHelper's checks compare
 * against them.
 */
namespace Zenvafen.BlindApi.Client
{
    public class BlindMessageType
    {
        public static string PAYLOAD = "Payload";
        public static string ASYM_ENCRYPTED = "AEBKID";

        public static string SWITCH_PUBKEY_REQUESTED = "SwitchPubKey-Requested";
        public static string SWITCH_PUBKEY_REJECTED = "SwitchPubKey-Rejected";

        public static string PAIRING_REQUESTED_MA = "Pairing-Requested-MA";
        public static string PAIRING_REQUESTED_CA = "Pairing-Requested-CA";
        public static string PAIRING_ACCEPTED = "Pairing-Accepted";
    }
}
