/*
 * Drives the phone app end to end. Each test starts a local tunnel server on a free port and
 * starts the phone with a master key named "Kek1". The test then plays the Client Application:
 * BlindClient objects send requests through the tunnel, the phone scans their QR strings, and the
 * test taps the phone's buttons. Client calls run on the thread pool and are waited on through Ca,
 * which pumps the phone's UI until the task ends, so the phone can answer while the client waits.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Android.Emulator;
using Microsoft.AspNetCore.Builder;
using Obvino.Models.Data;
using Obvino.Proto;
using Obvino.Proto.Crypto;
using Obvino.Proto.Zenvafen;
using Obvino.Proto.Zenvafen.Api;
using Obvino.Shared.Core;
using QrsApp;
using QrsApp.Main;
using Xamarin.Forms;
using Xunit;
using Zenvafen.BlindApi.Client;
using Zenvafen.MobileClient;
using Zenvafen.Tunnel;

// Scans of a Client Application's QR code through the tunnel stand-in; the test plays the CA.
public class ScanTests : IDisposable
{
    private readonly string _url;
    private readonly WebApplication _server;
    private readonly Phone _phone;
    /// <summary>
    /// This is the master key loaded into the phone. The wrap test decrypts the phone's output with
    /// it directly to check what the phone produced.
    /// </summary>
    private readonly CryptoKey _masterKey = CryptoUtils.GetRandomSymKey();

    public ScanTests()
    {
        var port = TunnelTests.FreePort();
        _url = $"http://127.0.0.1:{port}/";
        _server = TunnelServer.Start(port);
        AppStartTests.StartPhone();
        // The name "Kek1" is checked later as the KekName that the phone writes into wrapped keys.
        _phone = AppStartTests.RestartWithKey("Kek1", _masterKey);
        // Every test starts from the camera page in scanning state.
        _phone.WaitFor("(camera: scanning)");
    }

    public void Dispose() => Task.Run(() => _server.StopAsync()).Wait();

    /// <summary>
    /// Blocking on the task without pumping would stop the phone from handling the very request the
    /// call waits for, so the phone is pumped until the task completes, with a limit of 30000.
    /// Result rethrows a failure wrapped in an AggregateException.
    /// </summary>
    private T Ca<T>(Func<Task<T>> call)
    {
        var task = Task.Run(call);
        _phone.Pump(() => task.IsCompleted, 30000);
        return task.Result;
    }

    /// <summary>
    /// When pairedBefore is true, the client uses the device key the phone has stored now, so no
    /// pairing step is needed. When it is false, ReceiverAsym stays null and the first request must
    /// go through pairing.
    /// </summary>
    private BlindClient NewCa(bool pairedBefore)
    {
        var ca = new BlindClient(_url, "test", "CA2MA");
        ca.InitClientApplication();
        ca.ReceiverAsym = pairedBefore ? new AsymKeyItem(MobUtils.LoadDeviceKeyItem().PubKey) : null;
        return ca;
    }

    /// <summary>
    /// The "report.pdf" value is later checked on the confirmation screen; requests built without
    /// this data lead to the error screens in other tests.
    /// </summary>
    private static byte[] FileData()
    {
        var data = new AssociatedData();
        data.AssociatedDataItems.Add(new AssociatedDataItem { Key = "File", Value = "report.pdf" });
        return data.GetByteString();
    }

    /// <summary>
    /// The steps run in order: wait for the prompt, read the phone's pairing request through the
    /// tunnel, tap to show the code, and check that the code on screen matches. Only after that is
    /// the phone's public key set, so that later requests are encrypted for it.
    /// </summary>
    private void Pair(BlindClient ca)
    {
        _phone.WaitFor("Continue Pairing");
        var pairing = Ca(() => ca.PollDecrypt(10000)).Data.GetPairingRequest();
        _phone.Tap("Continue Pairing");
        Assert.Contains(pairing.PairingCode, _phone.WaitFor("Pairing Code:"));
        ca.ReceiverAsym = new AsymKeyItem(pairing.PubKey);
    }

    private BlindClient ScanAndPairNewCa()
    {
        var ca = NewCa(pairedBefore: false);
        // The pairing request is queued before the scan, so it is waiting in the tunnel when the
        // phone reads after scanning.
        Ca(() => ca.EncryptSendTypedMessage(TypedMessage.Create(BlindMessageType.PAIRING_REQUESTED_CA, new StringObject())));
        _phone.Scan(ca.GetQrString("wrapkey"));
        Pair(ca);
        return ca;
    }

    /// <summary>
    /// Reflection sets a private field of the Actions page to visible, which lets the tests tap
    /// debug-only controls.
    /// </summary>
    private void OpenDebugActions()
    {
        _phone.Tap("Stop Scanning");
        _phone.Tap("Actions ...");
        var page = ((App)Application.Current).ActionsPage;
        ((View)typeof(ActionsPage).GetField("vwDebugOnlyControls", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).IsVisible = true;
    }

    [Fact]
    public void PairsWrapsAKeyAndUnwrapsItWithoutPairingAgain()
    {
        var ca = ScanAndPairNewCa();
        var dek = CryptoUtils.GetRandomSymKey();
        Ca(() => ca.EncryptSend(new WrapKeyRequest { UnwrappedKey = dek, AssociatedData = FileData() }));
        _phone.Tap("Continue");
        var screen = _phone.WaitFor("YES");
        // Removing "\r" makes the check hold whichever line ending the screen text uses.
        Assert.Contains("Tunnel Server :\n" + _url, screen.Replace("\r", ""));
        Assert.Contains("WRAP (to STORE your DEK key)", screen);
        Assert.Contains("report.pdf", screen);
        _phone.Tap("YES");
        var wrapped = Ca(() => ca.PollDecrypt(10000)).Data.TypedMessage.Create<WrapKeyResponse>();
        _phone.WaitFor("Loaded Keys:");
        Assert.Equal("Kek1", AssociatedData.Create(wrapped.AssociatedData).KekName);
        // Decrypting the wrapped key with the phone's master key gives back the original DEK,
        // which shows that wrapping means encrypting the DEK under that key.
        Assert.Equal(dek.Key, CryptoKey.Create(CryptoUtils.SymDecrypt(wrapped.WrappedKey, _masterKey)).Key);

        var ca2 = NewCa(pairedBefore: false);
        // The second client reuses the first one's receiver key, so the unwrap goes straight to
        // confirmation without pairing again.
        ca2.ReceiverAsym = ca.ReceiverAsym;
        Ca(() => ca2.EncryptSend(new UnwrapKeyRequest { WrappedKey = wrapped.WrappedKey, AssociatedData = wrapped.AssociatedData }));
        _phone.Tap("Scan");
        _phone.Scan(ca2.GetQrString("unwrapkey"));
        Assert.Contains("UNWRAP (to READ/WRITE your DATA)", _phone.WaitFor("YES"));
        _phone.Tap("YES");
        Assert.Equal(dek.Key, Ca(() => ca2.PollDecrypt(10000)).Data.TypedMessage.Create<UnwrapKeyResponse>().UnwrappedKey.Key);
    }

    [Fact]
    public void NoSendsNothingAndAWrongMasterKeyShowsItsError()
    {
        // The key is wrapped under a random key rather than the master key, so the phone's later
        // unwrap fails with the wrong-master-key message.
        var request = new UnwrapKeyRequest { WrappedKey = CryptoUtils.SymEncrypt(CryptoUtils.GetRandomSymKey(), CryptoUtils.GetRandomSymKey()), AssociatedData = FileData() };
        var ca = NewCa(pairedBefore: true);
        Ca(() => ca.EncryptSend(request));
        _phone.Scan(ca.GetQrString("unwrapkey"));
        _phone.WaitFor("YES");
        _phone.Tap("NO");
        _phone.WaitFor("Loaded Keys:");
        // After NO the phone sends nothing, so a short 500 poll ends in an error.
        Assert.True(Ca(() => ca.PollDecrypt(500)).IsError());

        var ca2 = NewCa(pairedBefore: true);
        Ca(() => ca2.EncryptSend(request));
        _phone.Tap("Scan");
        _phone.Scan(ca2.GetQrString("unwrapkey"));
        _phone.WaitFor("YES");
        _phone.Tap("YES");
        _phone.WaitFor("decrypting with the wrong Master Key");
    }

    [Fact]
    public void ScanErrorsShowAndReturnToTheMainPage()
    {
        _phone.Scan("hello");
        _phone.WaitFor("non-supported QR CODE");
        _phone.Answer(true);

        var ca = NewCa(pairedBefore: true);
        // A valid wrap request is queued, but the QR string names signdata, so the phone rejects
        // the command itself.
        Ca(() => ca.EncryptSend(new WrapKeyRequest { UnwrappedKey = CryptoUtils.GetRandomSymKey(), AssociatedData = FileData() }));
        _phone.Scan(ca.GetQrString("signdata"));
        _phone.WaitFor("unsupported cmd='signdata'");
        _phone.Answer(true);
        _phone.WaitFor("Loaded Keys:");

        _phone.Tap("Scan");
        // Nothing was sent for this client, and the phone shows Server Error.
        _phone.Scan(NewCa(pairedBefore: true).GetQrString("wrapkey"));
        _phone.WaitFor("Server Error");
        _phone.Answer(true);

        // This client points at a free port where nothing listens.
        var nowhere = new BlindClient($"http://127.0.0.1:{TunnelTests.FreePort()}/", "test", "CA2MA");
        nowhere.InitClientApplication();
        _phone.Tap("Scan");
        _phone.Scan(nowhere.GetQrString("wrapkey"));
        _phone.WaitFor("Server Error");
        _phone.Answer(true);
        _phone.WaitFor("Loaded Keys:");

        var noData = NewCa(pairedBefore: true);
        // A wrap request without associated data leads to the generic error screen.
        Ca(() => noData.EncryptSend(new WrapKeyRequest { UnwrappedKey = CryptoUtils.GetRandomSymKey() }));
        _phone.Tap("Scan");
        _phone.Scan(noData.GetQrString("wrapkey"));
        _phone.WaitFor("-- ERROR --");
        _phone.Answer(true);
        _phone.WaitFor("Loaded Keys:");
    }

    [Fact]
    public void ARequestThatFailsToLoadAfterPairingShowsItsError()
    {
        var ca = ScanAndPairNewCa();
        Ca(() => ca.EncryptSend(new WrapKeyRequest { UnwrappedKey = CryptoUtils.GetRandomSymKey() }));
        _phone.Tap("Continue");
        _phone.WaitFor("-- ERROR --");
        // The loading popup must be gone by the time the error is shown.
        Assert.DoesNotContain("(loading...)", _phone.Screen());
        _phone.Answer(true);
        _phone.WaitFor("Loaded Keys:");
    }

    [Fact]
    public void AfterResetPairingTheCaRejectsTheSwitchAndPairsAgain()
    {
        // This client still holds the device key from before the reset, which the assert below
        // shows has changed.
        var oldKeyCa = NewCa(pairedBefore: true);
        OpenDebugActions();
        _phone.Tap("Reset Pairing");
        _phone.Pump(() => !_phone.Screen().Contains("(loading...)"), 5000);
        var newKeyId = MobUtils.LoadDeviceKeyItem().KeyHashId;
        Assert.NotEqual(oldKeyCa.ReceiverAsym.KeyHashId, newKeyId);
        _phone.Back();

        Ca(() => oldKeyCa.EncryptSend(new WrapKeyRequest { UnwrappedKey = CryptoUtils.GetRandomSymKey(), AssociatedData = FileData() }));
        _phone.Tap("Scan");
        _phone.Scan(oldKeyCa.GetQrString("wrapkey"));
        // Instead of answering the request, the phone asks the CA to switch to the new key id.
        var switchRequest = Ca(() => oldKeyCa.PollDecrypt(10000)).Data;
        Assert.True(switchRequest.IsSwitchRequested);
        Assert.Equal(newKeyId, switchRequest.GetSwitchPubKeyRequest());
        // The CA drops the old key and rejects the switch. Pairing then runs again, and the next
        // wrap request reaches the confirmation screen.
        oldKeyCa.ReceiverAsym = null;
        Ca(() => oldKeyCa.EncryptSendTypedMessage(TypedMessage.Create(BlindMessageType.SWITCH_PUBKEY_REJECTED, new StringObject())));
        Pair(oldKeyCa);
        Ca(() => oldKeyCa.EncryptSend(new WrapKeyRequest { UnwrappedKey = CryptoUtils.GetRandomSymKey(), AssociatedData = FileData() }));
        _phone.Tap("Continue");
        _phone.WaitFor("WRAP (to STORE your DEK key)");
    }

    [Fact]
    public void EnteredQrCodeStringsRunTheScanAndTestShowsTheLoadingPopup()
    {
        OpenDebugActions();
        // The Test button shows the loading popup right away, and the popup must clear within the
        // limit.
        _phone.Tap("Test");
        Assert.Contains("(loading...)", _phone.Screen());
        _phone.Pump(() => !_phone.Screen().Contains("(loading...)"), 5000);

        _phone.Tap("Enter Qr Code String");
        // An empty entered string leads to the Backup Master Key page.
        _phone.Type("Qr Code String", "");
        _phone.Tap("Continue");
        _phone.WaitFor("Backup Master Key");

        var ca = NewCa(pairedBefore: true);
        Ca(() => ca.EncryptSend(new WrapKeyRequest { UnwrappedKey = CryptoUtils.GetRandomSymKey(), AssociatedData = FileData() }));
        _phone.Tap("Enter Qr Code String");
        _phone.Type("Qr Code String", "qrid://" + ca.GetQrString("wrapkey").Substring(QrCommand.Prefix.Length));
        _phone.Tap("Continue");
        _phone.WaitFor("WRAP (to STORE your DEK key)");
    }
}
