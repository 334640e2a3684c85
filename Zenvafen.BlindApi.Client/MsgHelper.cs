/*
 * Holds the result of BlindClient.DoubleDecrypt: the symmetric-decrypted outer message, the
 * asymmetric wrapper and inner message when there was a second layer, or an error. Its properties
 * classify the message by MessageType. IsPayload, IsPairingRequestedByMa and GetPairingRequest
 * look only at the inner message, so they are false or unusable for symmetric-only messages. The
 * other checks use TypedMessage, which prefers the inner message and falls back to the outer one.
 */
using Obvino.Proto;
using Obvino.Proto.Crypto;

namespace Zenvafen.BlindApi.Client
{
    public class MsgHelper : ProtoBase
    {
        public string ErrorMessage;

        public TypedMessage TypedMessageSym;
        public TypedMessage TypedMessageAsym;
        public AsymEncryptedBytesWithKeyId AsymEncrypted;

        public TypedMessage TypedMessage
        {
            get
            {
                return TypedMessageAsym ?? TypedMessageSym;
            }
        }

        /// <summary>
        /// Returns this so DoubleDecrypt can set the error and return in one statement.
        /// </summary>
        public MsgHelper SetError(string errorMessage)
        {
            ErrorMessage = errorMessage;
            return this;
        }

        public bool IsError
        {
            get
            {
                return !string.IsNullOrEmpty(ErrorMessage);
            }
        }

        public bool IsDoubleEncrypted
        {
            get
            {
                return TypedMessageSym?.MessageType == BlindMessageType.ASYM_ENCRYPTED;
            }
        }

        public bool IsKeyIdDifferent
        {
            get
            {
                // True when the wrapper was parsed but never decrypted, which is the state
                // DoubleDecrypt leaves on a key id mismatch.
                return AsymEncrypted != null && TypedMessageAsym == null;
            }
        }

        public bool IsPayload
        {
            get
            {
                return TypedMessageAsym?.MessageType == BlindMessageType.PAYLOAD;
            }
        }

        public bool IsSwitchRequested
        {
            get
            {
                return TypedMessage?.MessageType == BlindMessageType.SWITCH_PUBKEY_REQUESTED;
            }
        }

        public bool IsSwitchRejected
        {
            get
            {
                return TypedMessage?.MessageType == BlindMessageType.SWITCH_PUBKEY_REJECTED;
            }
        }


        public bool IsPairingRequestedByMa
        {
            get
            {
                return TypedMessageAsym?.MessageType == BlindMessageType.PAIRING_REQUESTED_MA;
            }
        }


        public bool IsPairingRequestedByCa
        {
            get
            {
                return TypedMessage?.MessageType == BlindMessageType.PAIRING_REQUESTED_CA;
            }
        }


        public Obvino.Proto.Zenvafen.Api.PairingRequest GetPairingRequest()
        {
            // Reads the inner message only; check IsPairingRequestedByMa first.
            return Obvino.Proto.Zenvafen.Api.PairingRequest.Create(TypedMessageAsym.MessageBytes);
        }

        public string GetSwitchPubKeyRequest()
        {
            // Reads whichever message TypedMessage picks; check IsSwitchRequested first.
            return Obvino.Proto.StringObject.Create(TypedMessage.MessageBytes).Value;
        }
    }
}
