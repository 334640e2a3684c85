/*
 * Holds the mobile app's key state and drives its exchanges with a domain's blind relay service.
 * The constructor hands the device to MobUtils so secure storage works, Init loads the saved
 * master key and the device key pair, and InitDomainAsync looks up a domain's configuration and
 * points a fresh BlindClient at its blind service URL. The master-key methods create a symmetric
 * master key, restore it from a password-encrypted QR code, or back it up, and save it through
 * MobUtils. A scanned QR command runs through DownloadRequestAsync, which polls for a payload or
 * starts pairing. WrapKey or UnwrapKey then answer the parsed request, and
 * QrCommandSendResponseAsync sends the answer back.
 */
namespace Zenvafen.MobileClient.Context
{
    using System;
    using System.Threading.Tasks;
    using Obvino.Client.Core;
    using Obvino.Models.Data;
    using Obvino.Models.Http;
    using Obvino.Models.KeyData;
    using Obvino.Proto;
    using Obvino.Proto.Crypto;
    using Obvino.Proto.Discovery;
    using Obvino.Proto.Zenvafen.Api;
    using Obvino.Shared.Core;
    using Zenvafen.BlindApi.Client;
    using Obvino.BlindApi.Models.BlindSession;
    using Zenvafen.Discovery.Client;
    using Zenvafen.MobileClient.Data;
    using Zenvafen.MobileClient.Device;
    using Zenvafen.MobileClient.Flows;

    public class ZenvafenAppContext : ApiClientBase
    {
        /// <summary>
        /// Null until Init or InitDomain runs, and Reset sets it to null again; the polling and
        /// sending methods all use it, so one of those two must run first.
        /// </summary>
        public BlindClient BlindClient { get; set; }

        public NewUserFlow NewUserFlow { get; set; }

        public ExistingUserFlow ExistingUserFlow { get; set; }

        public BackupFlow BackupFlow { get; set; }

        public QrCommandFlow QrCommandFlow { get; set; }

        /// <summary>
        /// Set by InitDomain; its BlindServiceUri becomes the BlindClient base URL.
        /// </summary>
        public ZenvafenConfiguration Config;

        /// <summary>
        /// Null when no master key is stored or created, which is what IsLoggedIn reports; WrapKey,
        /// UnwrapKey, BackupMasterKeyAsync and payload parsing read it, so they need a key to be
        /// present.
        /// </summary>
        public OrangeKeys OrangeKeys { get; set; }

        public bool IsLoggedIn => OrangeKeys is not null;

        /// <summary>
        /// Key pair that identifies this device to the blind service; Init loads or generates it
        /// and ResetPairing replaces it.
        /// </summary>
        private AsymKeyItem DeviceKeyItem;

        public ZenvafenAppContext(IDevice device)
        {
            // MobUtils keeps the device in a static property, so all later MobUtils storage calls
            // go to this device, and building a second context replaces it for the whole process.
            MobUtils.Device = device;

            NewUserFlow = new NewUserFlow();
            ExistingUserFlow = new ExistingUserFlow();

            BackupFlow = new BackupFlow();
            QrCommandFlow = new QrCommandFlow();
        }

        public bool Init()
        {
            // LoadOrangeKeys returns null when no master key is stored, which leaves IsLoggedIn
            // false.
            OrangeKeys = MobUtils.LoadOrangeKeys();
            // Throws ApplicationException if a newly generated key pair cannot be read back from
            // storage.
            DeviceKeyItem = MobUtils.LoadOrGenerateDeviceKeyItem();
            // This client gets no BaseUrl here; InitDomain replaces it with one that points at the
            // domain's blind service.
            BlindClient = new BlindClient("MA2CA");
            return true;
        }

        public void ResetPairing()
        {
            // Overwrites the stored device key pair, so later pairing and switch requests carry
            // the new key's hash id.
            DeviceKeyItem = MobUtils.ReGenerateDeviceKeyItem();
        }

        public async Task<HttpResponseModel<StringResponse>> InitDomainAsync(string domain)
        {
            var config = await DiscoveryClient.Instance.GetDomainZenvafenConfigurationAsync(domain);
            // A failed discovery lookup comes back as an error response and leaves the current
            // context unchanged.
            if (!config.IsSuccess())
            {
                return ErrorResponse<StringResponse>(config);
            }

            // InitDomain returns true in every case, so the success response follows whenever
            // discovery succeeds.
            return InitDomain(config.Data.ZenvafenConfiguration) ? SuccessStringResponse() : ErrorStringResponse(@"Domain '" + domain + @"' supports ZENVAFEN protocols but ZENVAFEN client initialization has failed");
        }

        public bool InitDomain(ZenvafenConfiguration config)
        {
            // Only the old client is dropped; the device key and the master key stay.
            this.Reset();
            this.Config = config;
            this.BlindClient = new BlindClient("MA2CA");
            this.BlindClient.BaseUrl = this.Config.BlindServiceUri;
            return true;
        }

        /// <summary>
        /// Clear domain specific context
        /// </summary>
        public void Reset()
        {
            BlindClient = null;
        }

        /// <summary>
        /// Packs a password-encrypted key and its name into a QR backup image and returns the
        /// image's QR text; ParseBackupImage reads such text back.
        /// </summary>
        public string GetQrCodeString(PasswordEncryptedBytes encryptedKey, string keyName)
        {
            var backup = new QrBackupImage();
            backup.Name = keyName;
            backup.Key = encryptedKey.GetBase64String();
            return backup.ToQrString();
        }

        /// <summary>
        /// The Conditional attribute removes every call to this method from builds without the
        /// DEBUG symbol, and the argument is not evaluated either.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void LogDebug(string message)
        {
            Console.WriteLine(DateTime.Now.ToString() + " - " + message);
        }

        /// <summary>
        /// Restores the master key from QR text and a password, then adopts and saves it. Only
        /// decryption is guarded, so an exception from PasswordEncryptedBytes.Create on bad QR text
        /// reaches the caller.
        /// </summary>
        public async Task<bool> ExistingMasterKeyAsync(string password, string qrCodeString, string keyName)
        {
            var encryptedKey = PasswordEncryptedBytes.Create(qrCodeString);
            ExistingUserFlow.OrangeKeysCandidate = new OrangeKeys();
            try
            {
                // Any exception here, such as one caused by a wrong password, becomes false;
                // OrangeKeys stays as it was, and the candidate is left on ExistingUserFlow with
                // no key.
                ExistingUserFlow.OrangeKeysCandidate.MasterKeySym = CryptoUtils.PasswordDecryptCryptoKey(encryptedKey, password);
            }
            catch (Exception)
            {
                return false;
            }

            ExistingUserFlow.OrangeKeysCandidate.KeyName = keyName;
            OrangeKeys = ExistingUserFlow.OrangeKeysCandidate;
            MobUtils.SaveOrangeKeys(OrangeKeys);
            return true;
        }

        /// <summary>
        /// Accepts either the backup image format or bare text. When Create yields an image with no
        /// Key, the whole text becomes the encrypted key and the name stays unset.
        /// </summary>
        public QrBackupImage ParseBackupImage(string text)
        {
            var qrBackupImage = QrBackupImage.Create(text);
            if (string.IsNullOrWhiteSpace(qrBackupImage.Key)) {
                // possibly "legacy (Base64) PasswordEncryptedBytes"
                qrBackupImage = new QrBackupImage();
                qrBackupImage.Key = text;
            }

            return qrBackupImage;
        }

        /// <summary>
        /// Stores the base64 of the password-encrypted master key in BackupFlow.QrCodeString and
        /// returns true; OrangeKeys must be set.
        /// </summary>
        public async Task<bool> BackupMasterKeyAsync(string password)
        {
            var encryptedKey = CryptoUtils.PasswordEncryptCryptoKey(OrangeKeys.MasterKeySym, password);
            BackupFlow.QrCodeString = encryptedKey.GetBase64String();
            return true;
        }

        /// <summary>
        /// Answers a parsed wrapkey request by encrypting its key with the master key. Needs
        /// WrapKeyRequest and AssociatedData from ParsePayload; the returned associated data
        /// carries the KekName that ParsePayload set to the master key's name.
        /// </summary>
        public WrapKeyResponse WrapKey()
        {
            var request = QrCommandFlow.WrapKeyRequest;

            return new WrapKeyResponse()
            {
                WrappedKey = CryptoUtils.SymEncrypt(request.UnwrappedKey, OrangeKeys.MasterKeySym),
                AssociatedData = QrCommandFlow.AssociatedData.GetByteString(),
            };
        }

        /// <summary>
        /// Decrypts the wrapped key from a parsed unwrapkey request with the master key and returns
        /// it as a CryptoKey; needs UnwrapKeyRequest from ParsePayload.
        /// </summary>
        public UnwrapKeyResponse UnwrapKey()
        {
            var request = QrCommandFlow.UnwrapKeyRequest;

            return new UnwrapKeyResponse()
            {
                UnwrappedKey = CryptoKey.Create(CryptoUtils.SymDecrypt(request.WrappedKey, OrangeKeys.MasterKeySym))
            };
        }

        /// <summary>
        /// Generates a random master key and keeps it, its password-encrypted copy and its name on
        /// NewUserFlow. It then becomes the current key and is saved, overwriting any earlier
        /// stored key.
        /// </summary>
        public async Task<bool> NewMasterKeyAsync(string password, string keyName)
        {
            NewUserFlow.MasterKeySym = CryptoUtils.GetRandomSymKey();
            NewUserFlow.PasswordEncryptedMasterKey = CryptoUtils.PasswordEncryptCryptoKey(NewUserFlow.MasterKeySym, password);
            NewUserFlow.KeyName = keyName;

            OrangeKeys = new OrangeKeys();
            OrangeKeys.MasterKeySym = NewUserFlow.MasterKeySym;
            OrangeKeys.KeyName = keyName;
            MobUtils.SaveOrangeKeys(OrangeKeys);
            return true;
        }

        /// <summary>
        /// Entry point for a scanned QR command: the flow is reset, then either Payload is filled
        /// or pairing starts, in which case HasPairing becomes true and
        /// DownloadRequestAfterPairingAsync waits for the payload.
        /// </summary>
        public async Task DownloadRequestAsync(QrCommand qrCommand)
        {
            QrCommandFlow.Init(qrCommand);
            try
            {
                await PayloadOrPairing();
                // After pairing starts or an error is recorded, Payload is still null, so nothing
                // is parsed.
                if (QrCommandFlow.HasPayload())
                {
                    // Needs OrangeKeys, because the master key name becomes the KekName of a
                    // wrapkey request.
                    QrCommandFlow.ParsePayload(this.OrangeKeys.KeyName);
                }
            }
            catch (Exception ex)
            {
                // Any exception from polling or parsing is stored as the flow's error message
                // instead of propagating.
                QrCommandFlow.ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Follows StartPairing with one longer poll, using 30000 against the quick poll's 2000,
        /// for the payload expected after approval. A server error or a non-payload reply goes into
        /// ErrorMessage, and unlike DownloadRequestAsync this method catches no exceptions.
        /// </summary>
        public async Task DownloadRequestAfterPairingAsync()
        {
            var pollResponse = await BlindClient.PollDecrypt(30000);
            if (pollResponse.IsError())
            {
                QrCommandFlow.ErrorMessage = @"Server Error - " + pollResponse.Message;
                return;
            }

            var msg = pollResponse.Data;
            if (!msg.IsPayload)
            {
                QrCommandFlow.ErrorMessage = @"Error - after PAIRING, we have expected PAYLOAD but received '" + msg.TypedMessage.MessageType + "'";
                return;
            }

            QrCommandFlow.Payload = msg.TypedMessage;
            QrCommandFlow.ParsePayload(this.OrangeKeys.KeyName);
        }

        /// <summary>
        /// First exchange for a QR command: it binds the client to the command and the device key,
        /// quick-polls, and branches on the reply. A payload ends it, a key-id mismatch tries to
        /// switch to this device's key, a pairing request from the other side starts pairing, and
        /// anything else becomes an error message.
        /// </summary>
        public async Task PayloadOrPairing()
        {
            QrCommandFlow.ErrorMessage = string.Empty;
            // Must run before any poll, because it passes the QR command and this device's key
            // pair to the client.
            BlindClient.InitMobileApplication(QrCommandFlow.QrCommand, DeviceKeyItem);
            var pollResponse = await BlindClient.PollDecrypt(2000); // quick-poll
            if (pollResponse.IsError())
            {
                QrCommandFlow.ErrorMessage = @"Server Error - " + pollResponse.Message;
                return;
            }

            var msg = pollResponse.Data;
            if (msg.IsPayload)
            {
                QrCommandFlow.Payload = msg.TypedMessage;
                return;
            }

            if (msg.IsKeyIdDifferent)
            {
                // Try to switch - User must have already logged in with this device, and approved an account creation
                var switchMessage = TypedMessage.Create(BlindMessageType.SWITCH_PUBKEY_REQUESTED, StringObject.CreateWithString(DeviceKeyItem.KeyHashId));
                // Sends this device's key hash id and waits, with a 60000 timeout argument, for
                // either the payload or a rejection.
                var switchResponse = await BlindClient.EncryptSendPollDecryptTypedMessage(switchMessage, 60000); // poll longer
                if (switchResponse.IsError())
                {
                    QrCommandFlow.ErrorMessage = @"Server Error - " + switchResponse.Message;
                    return;
                }

                var msg2 = switchResponse.Data;
                if (msg2.IsPayload)
                {
                    QrCommandFlow.Payload = msg2.TypedMessage;
                    return;
                }

                if (msg2.IsSwitchRejected)
                {
                    // User must approve pairing
                    await StartPairing();
                    return;
                }

                // The reply was neither a payload nor a rejection, so the response message is
                // reported as unexpected.
                QrCommandFlow.ErrorMessage = @"Unexpected - " + switchResponse.Message;
                return;
            }

            // only PAIRING_REQUESTED_...
            if (msg.IsPairingRequestedByCa)
            {
                await StartPairing();
                return;
            }

            // Reached when the quick-poll reply is not a payload, a key mismatch or a pairing
            // request.
            QrCommandFlow.ErrorMessage = @"Unexpected state - see the source code";
        }


        /// <summary>
        /// Sends a pairing request with this device's public key, key hash id and a random
        /// three-letter lowercase code. It is stored in the flow only if sending succeeds, and
        /// storing it makes HasPairing true.
        /// </summary>
        public async Task StartPairing()
        {
            string code = CryptoUtils.GetRandomLowercaseLetters(3);

            var pairingRequest = PairingRequest.Create(DeviceKeyItem.PubKey, DeviceKeyItem.KeyHashId, code);

            var encryptMessage = TypedMessage.Create(BlindMessageType.PAIRING_REQUESTED_MA, pairingRequest);
            var sendResponse = await BlindClient.EncryptSendTypedMessage(encryptMessage);
            if (sendResponse.IsError())
            {
                QrCommandFlow.ErrorMessage = @"Server Error - " + sendResponse.Message;
                return;
            }

            // After this, we have to wait for CA user to approve pairing, meanwhile polling

            QrCommandFlow.PairingRequest = pairingRequest;
        }

        /// <summary>
        /// Encrypts and sends a response such as the WrapKey or UnwrapKey result; success returns
        /// an empty StringObject, and failure returns a server error with the send message.
        /// </summary>
        public async Task<HttpResponseModel<StringObject>> QrCommandSendResponseAsync(ProtoBase response)
        {
            var result = await BlindClient.EncryptSend(response);
            if (result.IsSuccess())
            {
                return SuccessResponse(new StringObject());
            }

            return ErrorResponse<StringObject>(@"Server Error - " + result.Message);
        }

        /// <summary>
        /// Creates a random key with the specified parameters (matching ENTRY keyname KeySpec)
        /// </summary>
        public TypedData CreateRandomKey(KeySpec keySpec)
        {
            // The comparison is exact and case-sensitive, so any other KeyAlgo, including null,
            // yields an asymmetric key pair.
            if (keySpec.KeyAlgo == @"AES")
            {
                return TypedData.Create(CryptoUtils.GetRandomSymKey());
            }

            return TypedData.Create(CryptoUtils.GetRandomAsymKeyPair());
        }
    }
}
