/*
 * Starts the tunnel server on a free loopback port for each test and runs BlindClient against it.
 * The tests cover a full pairing with one payload round trip and its message counters, a switch
 * request encrypted with the session key only, a poll that times out with an error, and
 * IsServiceUp. FreePort is also used by ScanTests.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Obvino.Models.Data;
using Obvino.Proto;
using Obvino.Proto.Zenvafen.Api;
using Obvino.Shared.Core;
using Xunit;
using Zenvafen.BlindApi.Client;
using Zenvafen.Tunnel;

public class TunnelTests : System.IDisposable
{
    private readonly string _url;
    private readonly WebApplication _server;

    public TunnelTests()
    {
        var port = FreePort();
        _url = $"http://127.0.0.1:{port}/";
        _server = TunnelServer.Start(port, "example.com=" + _url);
    }

    public void Dispose() => _server.StopAsync().GetAwaiter().GetResult();

    /// <summary>
    /// Port 0 makes the OS choose an unused loopback port; the listener is then stopped so the
    /// server can bind that port.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task CaAndPhonePairAndExchangeAPayload()
    {
        var ca = new BlindClient(_url, "test", "CA2MA");
        ca.InitClientApplication();
        var phone = new BlindClient("MA2CA");
        var phoneKey = new AsymKeyItem(CryptoUtils.GetRandomAsymKeyPair());
        phone.InitMobileApplication(QrCommand.Create(ca.GetQrString("wrapkey")), phoneKey);

        // The CA's send-and-poll is started without await, so it waits in the tunnel while the
        // phone answers, and it is awaited further down.
        var caPairing = ca.EncryptSendPollDecryptTypedMessage(TypedMessage.Create(BlindMessageType.PAIRING_REQUESTED_CA, new StringObject()), 5000);
        Assert.True((await phone.PollDecrypt(5000)).Data.IsPairingRequestedByCa);
        // The phone answers with its public key, its key id and the pairing code "abc", which the
        // CA checks below.
        await phone.EncryptSendTypedMessage(TypedMessage.Create(BlindMessageType.PAIRING_REQUESTED_MA, PairingRequest.Create(phoneKey.PubKey, phoneKey.KeyHashId, "abc")));
        var pairing = (await caPairing).Data;
        Assert.True(pairing.IsPairingRequestedByMa);
        Assert.Equal("abc", pairing.GetPairingRequest().PairingCode);
        ca.ReceiverAsym = new AsymKeyItem(pairing.GetPairingRequest().PubKey);

        var dek = CryptoUtils.GetRandomSymKey();
        // The same pattern is used here: the CA's request stays pending until the phone's response
        // arrives.
        var caRequest = ca.EncryptSendPollDecrypt(new WrapKeyRequest { UnwrappedKey = dek }, 5000);
        var payload = (await phone.PollDecrypt(5000)).Data;
        Assert.True(payload.IsPayload);
        Assert.Equal(dek.Key, payload.TypedMessage.Create<WrapKeyRequest>().UnwrappedKey.Key);
        Assert.True((await phone.EncryptSend(new UnwrapKeyResponse { UnwrappedKey = dek })).IsSuccess());
        var answer = (await caRequest).Data;
        Assert.Equal(dek.Key, answer.TypedMessage.Create<UnwrapKeyResponse>().UnwrappedKey.Key);
        // Pins the message and expected-response counters of both sides after pairing and one
        // payload round trip.
        Assert.Equal((2, 5, 4, 3), (ca.MessageNumber, ca.ExpectedResponseNumber, phone.MessageNumber, phone.ExpectedResponseNumber));
    }

    [Fact]
    public void ASymmetricOnlySwitchRequestGivesTheRequestedKeyId()
    {
        var ca = new BlindClient(_url, "test", "CA2MA");
        ca.InitClientApplication();
        // Passing null as the asymmetric key encrypts with the session key only, and the same
        // client decrypts the message.
        var request = ca.DoubleEncryptTypedMessage(TypedMessage.Create(BlindMessageType.SWITCH_PUBKEY_REQUESTED, StringObject.CreateWithString("key-1")), ca.SessionKey, null);
        var msg = ca.DoubleDecrypt(request);
        Assert.True(msg.IsSwitchRequested);
        Assert.Equal("key-1", msg.GetSwitchPubKeyRequest());
    }

    [Fact]
    public async Task PollWithNothingToReceiveIsAnErrorInTime()
    {
        var ca = new BlindClient(_url, "test", "CA2MA");
        ca.InitClientApplication();
        var watch = Stopwatch.StartNew();
        var response = await ca.PollDecrypt(300);
        Assert.True(response.IsError());
        Assert.Contains("No message", response.Message);
        // The 300 poll must end as an error well before 5000 ms, which shows the poll limit is
        // honoured.
        Assert.True(watch.ElapsedMilliseconds < 5000);
    }

    [Fact]
    public async Task IsServiceUpOnlyWhereTheServerListens()
    {
        Assert.True(await new BlindClient(_url, "test", "CA2MA").IsServiceUp());
        // Nothing listens on a newly chosen free port, so IsServiceUp must return false there.
        Assert.False(await new BlindClient($"http://127.0.0.1:{FreePort()}/", "test", "CA2MA").IsServiceUp());
    }
}
