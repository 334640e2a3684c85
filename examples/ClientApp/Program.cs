// Example Client Application: asks the phone (QRS) through the tunnel server to wrap a new data key or unwrap one.
namespace ClientApp
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Obvino.Proto;
    using Obvino.Proto.Crypto;
    using Obvino.Proto.Zenvafen;
    using Obvino.Proto.Zenvafen.Api;
    using Obvino.Shared.Core;
    using Zenvafen.BlindApi.Client;

    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // args[0] is the server URL and args[1] the command; unwrapkey also needs args[2]. A
            // bad command line returns 2.
            if (args.Length < 2 || (args[1] != "wrapkey" && args[1] != "unwrapkey") || (args[1] == "unwrapkey" && args.Length < 3))
            {
                Console.WriteLine("Usage: ClientApp <server-url> wrapkey | unwrapkey <wrapped-key>   (phone keys in $ZENVAFEN_CA_KEYS, default ./ca-keys)");
                return 2;
            }

            // Without the variable the folder is ./ca-keys relative to the working directory;
            // CreateDirectory does nothing when it already exists.
            var folder = Environment.GetEnvironmentVariable("ZENVAFEN_CA_KEYS") ?? "ca-keys";
            Directory.CreateDirectory(folder);
            IAsymKeyItemProvider keys = new FileAsymKeyItemProvider(folder);

            ProtoBase request;
            // Set only for wrapkey, where the new key is printed next to its wrapped form.
            CryptoKey dek = null;
            if (args[1] == "wrapkey")
            {
                dek = CryptoUtils.GetRandomSymKey();
                var ad = new AssociatedData();
                ad.AssociatedDataItems.Add(new AssociatedDataItem { Key = "File", Value = "report.pdf" });
                ad.AssociatedDataItems.Add(new AssociatedDataItem { Key = "Date", Value = DateTime.Now.ToString("yyyy-MM-dd") });
                request = new WrapKeyRequest { UnwrappedKey = dek, AssociatedData = ad.GetByteString() };
            }
            else
            {
                // args[2] is the base64 "Wrapped key" printed by an earlier wrapkey run; its
                // associated data is sent back unchanged. Text that is not base64 throws here.
                var wrapped = ProtoBase.Parse<WrapKeyResponse>(args[2]);
                request = new UnwrapKeyRequest { WrappedKey = wrapped.WrappedKey, AssociatedData = wrapped.AssociatedData };
            }

            var client = new BlindClient(args[0], "ClientApp", "CA2MA");
            client.InitClientApplication();
            Console.WriteLine("Scan this QR string with the phone:");
            Console.WriteLine(client.GetQrString(args[1]));

            var keyId = keys.GetMostRecentKeyId();
            // An empty id means no phone key is stored, so the first message is a pairing request
            // encrypted only with the session key.
            client.ReceiverAsym = keyId == string.Empty ? null : keys.Get(keyId);
            var msg = client.ReceiverAsym != null
                ? await SendAsync(client, client.DoubleEncryptPayload(request), "the phone's answer")
                : await SendAsync(client, SymOnly(client, BlindMessageType.PAIRING_REQUESTED_CA), "the phone's pairing request");
            // Each branch either ends Main or sends again and takes the next reply; a null from
            // SendAsync ends the loop and the run returns 1.
            while (msg != null)
            {
                if (msg.IsPairingRequestedByMa)
                {
                    var pairing = msg.GetPairingRequest();
                    Console.Write("Type the code that the phone shows: ");
                    // The code is trimmed before comparing; a mismatch ends the run without
                    // storing the phone's key.
                    if (Console.ReadLine()?.Trim() != pairing.PairingCode)
                    {
                        Console.WriteLine("Wrong code: the phone is not paired.");
                        return 1;
                    }

                    // The phone's key is stored and marked most recent before the payload is sent,
                    // so a later run starts without pairing.
                    var item = new AsymKeyItem(pairing.PubKey);
                    keys.SaveAsymKeyItem(item);
                    keys.SetMostRecentKeyId(item.KeyHashId);
                    client.ReceiverAsym = item;
                    msg = await SendAsync(client, client.DoubleEncryptPayload(request), "the phone's answer");
                }
                else if (msg.IsSwitchRequested && keys.Get(msg.GetSwitchPubKeyRequest()) is AsymKeyItem held)
                {
                    keys.SetMostRecentKeyId(held.KeyHashId);
                    client.ReceiverAsym = held;
                    msg = await SendAsync(client, client.DoubleEncryptPayload(request), "the phone's answer");
                }
                else if (msg.IsSwitchRequested)
                {
                    // An unknown key is refused with a session-key-only message, and the reply
                    // awaited is a new pairing request.
                    msg = await SendAsync(client, SymOnly(client, BlindMessageType.SWITCH_PUBKEY_REJECTED), "the phone's pairing request (the phone's key is not known here)");
                }
                else if (msg.IsPayload && request is WrapKeyRequest)
                {
                    var answer = msg.TypedMessage.Create<WrapKeyResponse>();
                    var ad = AssociatedData.Create(answer.AssociatedData);
                    Console.WriteLine("DEK: " + Convert.ToBase64String(dek.Key));
                    // This base64 string is the args[2] that a later unwrapkey run takes.
                    Console.WriteLine("Wrapped key (for unwrapkey): " + answer.GetBase64String());
                    Console.WriteLine("KekName: " + ad.KekName);
                    ad.AssociatedDataItems.ForEach(i => Console.WriteLine(i.Key + ": " + i.Value));
                    return 0;
                }
                else if (msg.IsPayload)
                {
                    // Here the request was an UnwrapKeyRequest, so the payload is read as
                    // UnwrapKeyResponse.
                    Console.WriteLine("Unwrapped DEK: " + Convert.ToBase64String(msg.TypedMessage.Create<UnwrapKeyResponse>().UnwrappedKey.Key));
                    return 0;
                }
                else
                {
                    Console.WriteLine("Unexpected message: " + (msg.IsError ? msg.ErrorMessage : msg.TypedMessage.MessageType));
                    return 1;
                }
            }

            return 1;
        }

        private static SymEncryptedBytes SymOnly(BlindClient client, string messageType) =>
            client.DoubleEncryptTypedMessage(TypedMessage.Create(messageType, new StringObject()), client.SessionKey, null);

        private static async Task<MsgHelper> SendAsync(BlindClient client, SymEncryptedBytes message, string waitingFor)
        {
            var text = message.GetBase64String();
            // At most five tries with 60000 passed each time; text is cleared after the first so
            // the later tries only wait and do not resend.
            for (var i = 0; i < 5; i++)
            {
                Console.WriteLine($"Waiting for {waitingFor}...");
                var response = await client.MessageSendPoll(text, 60000);
                text = null;
                if (response.IsSuccess())
                {
                    return client.DoubleDecrypt(response.Data.Message);
                }

                Console.WriteLine(response.Message);
            }

            // Reached only after five failed tries; Main then returns 1.
            return null;
        }
    }
}
