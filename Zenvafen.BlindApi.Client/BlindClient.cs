/*
 * Talks to a relay tunnel service. Outgoing messages get two encryption layers and are posted to
 * the MessageSendPoll endpoint, and the client can long-poll for a reply, which it then unwraps.
 * On the client-app side, InitClientApplication generates a random session key and sender key
 * pair, and GetQrString publishes them. On the mobile side, InitMobileApplication reads the
 * server, session key and the other side's public key from the scanned QrCommand. Outgoing data is
 * asymmetrically encrypted to ReceiverAsym when it is set, then encrypted with SessionKey;
 * incoming data is decrypted with SessionKey and SenderAsym. MessageNumber and
 * ExpectedResponseNumber sequence every request, and all send and poll calls share them.
 */
using Obvino.BlindApi.Models.BlindSession;
using Obvino.Client.Core;
using Obvino.Models.Data;
using Obvino.Models.Http;
using Obvino.Proto;
using Obvino.Proto.Crypto;
using Obvino.Proto.Zenvafen.Api;
using Obvino.Shared.Core;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Zenvafen.BlindApi.Client
{
    public class BlindClient : ApiClient
    {
        /// <summary>
        /// A dedicated client with a 200-second timeout carries every tunnel post, so long polls
        /// (the default is 120000 ms) finish before the HTTP layer gives up.
        /// </summary>
        private HttpClient _pollingClient;

        /// <summary>
        /// One-shot flag: when true, the next InitMobileApplication keeps the current counters and
        /// clears the flag.
        /// </summary>
        public bool DoNotResetMessageNumbers = false;

        public string Direction { get; }
        public CryptoKey SessionKey { get; set; }

        public AsymKeyItem SenderAsym { get; set; }
        public AsymKeyItem ReceiverAsym { get; set; }

        public string SenderPubKey
        {
            get
            {
                return SenderAsym.PubKeyString;
            }
        }

        /// <summary>
        /// Identifies the tunnel to the server. The client app sets it to its own public key, and
        /// the mobile side sets it to the ClientPub read from the QR code, so both sides name the
        /// same tunnel.
        /// </summary>
        public string TunnelPubKey { get; set; }

        /// <summary>
        /// Pre-incremented in MessageSendPoll, so after a reset the first request carries 1.
        /// </summary>
        public int MessageNumber { get; set; }
        /// <summary>
        /// Lowest response number MessageSendPoll accepts; it only ever grows.
        /// </summary>
        public int ExpectedResponseNumber { get; set; }


        /// <summary>
        /// Passes no base URL; InitFromQrCommand sets BaseUrl later.
        /// </summary>
        public BlindClient(string direction) : base(null)
        {
            Direction = direction ?? "CA2MA";
            InitPollingClient();
        }

        public BlindClient(string baseUrl, string appName, string direction) : base(baseUrl)
        {
            Direction = direction ?? "CA2MA";
            AppName = appName;

            InitPollingClient();
        }


        private void InitPollingClient()
        {
            _pollingClient = new HttpClient();
            _pollingClient.Timeout = TimeSpan.FromSeconds(200);
        }


        public override string DefaultPort()
        {
            return "5000";
        }

        /// <summary>
        /// SenderAsym must hold a KeyPair, because incoming asymmetric layers are decrypted with
        /// its private key.
        /// </summary>
        public void InitMobileApplication(QrCommand qc, AsymKeyItem senderKeyItem)
        {
            SenderAsym = senderKeyItem;
            InitFromQrCommand(qc);

            if (DoNotResetMessageNumbers)
            {
                DoNotResetMessageNumbers = false;
                return;
            }

            ResetMessageNumbers();
        }

        /// <summary>
        /// Must run before GetQrString, which reads SessionKey and SenderAsym.
        /// </summary>
        public void InitClientApplication()
        {
            InitRandomSenderKeys();
            ResetMessageNumbers();
        }

        private void ResetMessageNumbers()
        {
            MessageNumber = 0;
            ExpectedResponseNumber = 1;
        }

        private void InitRandomSenderKeys()
        {
            SessionKey = CryptoUtils.GetRandomSymKey();

            var keys = CryptoUtils.GetRandomAsymKeyPair();
            SenderAsym = new AsymKeyItem(keys);


            TunnelPubKey = SenderAsym.PubKeyString;
        }

        public string GetQrString(string qrCommand)
        {
            return new QrCommand
            {
                Cmd = qrCommand,
                Server = BaseUrl,
                ClientPub = SenderAsym.PubKeyString,
                SessionKey = SessionKey.GetBase64String()
            }.ToQrString();
        }

        /// <summary>
        /// The QR's ClientPub becomes both the receiver key, so replies to the client app get an
        /// asymmetric layer, and the tunnel key.
        /// </summary>
        private void InitFromQrCommand(QrCommand qc)
        {
            BaseUrl = qc.Server;
            SessionKey = CryptoKey.Create(qc.SessionKey);

            ReceiverAsym = new AsymKeyItem(qc.ClientPub);
            TunnelPubKey = qc.ClientPub;
        }


        /// <summary>
        /// Server or transport errors come back as an error response. A decryption failure instead
        /// comes back as a success whose MsgHelper has ErrorMessage set, so callers must check
        /// both.
        /// </summary>
        public async Task<HttpResponseModel<MsgHelper>> EncryptSendPollDecrypt(ProtoBase request, int timeoutMs)
        {
            var enc = DoubleEncryptPayload(request).GetBase64String();

            var respSendPoll = await MessageSendPoll(enc, timeoutMs);
            if (respSendPoll.IsError())
            {
                return ErrorResponse<MsgHelper>(respSendPoll);
            }

            var respDecryptedHelper = DoubleDecrypt(respSendPoll.Data.Message);
            return SuccessResponse(respDecryptedHelper);
        }


        /// <summary>
        /// Same flow as EncryptSendPollDecrypt, but the caller builds the TypedMessage, which lets
        /// control types such as pairing or key-switch messages through.
        /// </summary>
        public async Task<HttpResponseModel<MsgHelper>> EncryptSendPollDecryptTypedMessage(TypedMessage request, int timeoutMs)
        {
            var enc = DoubleEncryptTypedMessage(request).GetBase64String();

            var respSendPoll = await MessageSendPoll(enc, timeoutMs);
            if (respSendPoll.IsError())
            {
                return ErrorResponse<MsgHelper>(respSendPoll);
            }

            var respDecryptedHelper = DoubleDecrypt(respSendPoll.Data.Message);
            return SuccessResponse(respDecryptedHelper);
        }



        /// <summary>
        /// MessageSend passes a timeout of -1, so the server is told no response is expected.
        /// </summary>
        public async Task<HttpResponseModel<MessageSendPollResponse>> EncryptSend(ProtoBase request)
        {
            var enc = DoubleEncryptPayload(request).GetBase64String();

            return await MessageSend(enc);
        }


        public async Task<HttpResponseModel<MessageSendPollResponse>> EncryptSendTypedMessage(TypedMessage request)
        {
            var enc = DoubleEncryptTypedMessage(request).GetBase64String();

            return await MessageSend(enc);
        }

        /// <summary>
        /// Sends a request with a null message, which still increments MessageNumber.
        /// </summary>
        public async Task<HttpResponseModel<MsgHelper>> PollDecrypt(int timeoutMs)
        {
            var respPoll = await MessagePoll(timeoutMs);
            if (respPoll.IsError())
            {
                return ErrorResponse<MsgHelper>(respPoll);
            }

            var respDecryptedHelper = DoubleDecrypt(respPoll.Data.Message);
            return SuccessResponse(respDecryptedHelper);
        }


        public SymEncryptedBytes DoubleEncryptPayload(byte[] data)
        {
            return DoubleEncryptPayload(data, SessionKey, ReceiverAsym);
        }

        public SymEncryptedBytes DoubleEncryptPayload(ProtoBase data)
        {
            var typedMessage = TypedMessage.Create(BlindMessageType.PAYLOAD, data);
            return DoubleEncryptTypedMessage(typedMessage);
        }

        public SymEncryptedBytes DoubleEncryptTypedMessage(TypedMessage typedMessage)
        {
            return DoubleEncryptTypedMessage(typedMessage, SessionKey, ReceiverAsym);
        }


        public SymEncryptedBytes DoubleEncryptPayload(byte[] data, CryptoKey symKey, AsymKeyItem pubKey)
        {
            var typedMessage = TypedMessage.Create(BlindMessageType.PAYLOAD, data);
            return DoubleEncryptTypedMessage(typedMessage, symKey, pubKey);
        }

        /// <summary>
        /// The inner layer is an ASYM_ENCRYPTED TypedMessage holding ciphertext tagged with the key
        /// id; the outer layer is symmetric. With a null pubKey only the outer layer is applied,
        /// and the receiver finds the message directly in TypedMessageSym.
        /// </summary>
        public SymEncryptedBytes DoubleEncryptTypedMessage(TypedMessage typedMessage, CryptoKey symKey, AsymKeyItem pubKey)
        {
            TypedMessage typedMessageEnc = typedMessage;

            if (pubKey != null)
            {
                // AsymEncrypt then wrap into a TypedMessage
                var enc = CryptoUtils.EncryptAsymWithKeyId(typedMessage.GetByteArray(), pubKey.PubKey);
                typedMessageEnc = TypedMessage.Create(BlindMessageType.ASYM_ENCRYPTED, enc);
            }

            // Sym encrypt
            var encryptedMessageSym = CryptoUtils.SymEncrypt(typedMessageEnc, symKey);
            return encryptedMessageSym;
        }


        public MsgHelper DoubleDecrypt(SymEncryptedBytes data)
        {
            return DoubleDecrypt(data, SessionKey, SenderAsym);
        }

        public MsgHelper DoubleDecrypt(string dataString)
        {
            return DoubleDecrypt(dataString, SessionKey, SenderAsym);
        }

        public MsgHelper DoubleDecrypt(string dataString, CryptoKey symKey, AsymKeyItem decryptionKey)
        {
            var data = SymEncryptedBytes.Create(dataString);
            return DoubleDecrypt(data, symKey, decryptionKey);
        }


        /// <summary>
        /// Reverses DoubleEncryptTypedMessage. If the key ids do not match, it returns early with
        /// AsymEncrypted set and TypedMessageAsym null, which MsgHelper.IsKeyIdDifferent detects.
        /// decryptionKey must come from a key pair, since its private key is used.
        /// </summary>
        public MsgHelper DoubleDecrypt(SymEncryptedBytes data, CryptoKey symKey, AsymKeyItem decryptionKey)
        {
            var result = new MsgHelper();

            // Try to SymDecrypt
            var resSymDec = CryptoUtils.TrySymDecrypt(data, symKey);
            if (resSymDec.IsError())
            {
                // On symmetric failure the result holds only the error, with every message field
                // null.
                return result.SetError(resSymDec.Message);
            }

            // Deserialize to TypedMessage
            result.TypedMessageSym = TypedMessage.Create(resSymDec.Data.Bytes);

            if (result.IsDoubleEncrypted)
            {
                // Deserialize from the TypedMessage
                result.AsymEncrypted = AsymEncryptedBytesWithKeyId.Create(result.TypedMessageSym.MessageBytes);

                // Test key ID
                if (result.AsymEncrypted.KeyId != decryptionKey.KeyHashId)
                {
                    return result.SetError(string.Concat("Asymmetric keys are not matching - payload message is encrypted with KeyHashId='", result.AsymEncrypted.KeyId, "' but we are trying to decrypt it with KeyHashId='", decryptionKey.KeyHashId, "'"));
                }

                // Asym decrypt with key from container
                var bytesAsymDec = CryptoUtils.DecryptAsym(result.AsymEncrypted.AsymEncryptedBytes, decryptionKey.GetPairsPrivateKey());

                // Save
                result.TypedMessageAsym = TypedMessage.Create(bytesAsymDec);
            }

            return result;
        }


        /// <summary>
        /// Posts to a separate MessagePoll endpoint with an explicit key and number, and leaves
        /// this client's counters untouched.
        /// </summary>
        public async Task<HttpResponseModel<MessagePollResponse>> MessagePollAsync(string pubKey, int expectedNumber)
        {
            var req = new MessagePollRequest
            {
                PubKey = pubKey,
                ExpectedNumber = expectedNumber
            };

            return await HttpPostAsync<MessagePollResponse>("api/ZenvafenTunnel/MessagePoll", req, _pollingClient);
        }


        public async Task<HttpResponseModel<MessageSendPollResponse>> MessagePoll(int timeoutMs = 120000)
        {
            return await MessageSendPoll(null, timeoutMs);
        }

        public async Task<HttpResponseModel<MessageSendPollResponse>> MessageSend(string message)
        {
            return await MessageSendPoll(message, -1);
        }

        public async Task<bool> IsServiceUp()
        {
            var test = await HttpGetAsync<StringObject>("api/ZenvafenTunnel/Test", null);
            return test.IsSuccess();
        }

        /// <summary>
        /// Response numbers are checked against ExpectedResponseNumber. For example, with
        /// ExpectedResponseNumber 3, a response numbered 2 is rejected, a response numbered 0
        /// counts as unnumbered and passes, and a response numbered 5 raises the expectation to 6.
        /// </summary>
        public async Task<HttpResponseModel<MessageSendPollResponse>> MessageSendPoll(string message, int pollingTimeoutMs)
        {
            var req = new MessageSendPollRequest
            {
                Direction = Direction,
                PubKey = TunnelPubKey,
                Message = message,
                MessageNumber = ++MessageNumber,
                ExpectedResponseNumber = ExpectedResponseNumber,
                ExpectResponse = pollingTimeoutMs >= 0,
                PollingTimeout = pollingTimeoutMs
            };

            var result = await HttpPostAsync<MessageSendPollResponse>("api/ZenvafenTunnel/MessageSendPoll", req, _pollingClient);
            if (result.IsError())
            {
                return ErrorResponse<MessageSendPollResponse>(result);
            }

            if (ExpectedResponseNumber > result.Data.MessageNumber && result.Data.MessageNumber > 0)
            {
                return ErrorResponse<MessageSendPollResponse>($"Unexpected MessageNumber in response ({result.Data.MessageNumber}) while expecting something >= ({ExpectedResponseNumber})");
            }

            // Math.Max keeps the value from falling on unnumbered responses: Max(3, 0 + 1) stays
            // 3.
            ExpectedResponseNumber = Math.Max(ExpectedResponseNumber, result.Data.MessageNumber + 1);

            return result;
        }
    }
}
