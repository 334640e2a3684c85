/*
 * Runs the blind-messaging client library with no server in the loop. A helper builds a CA-side
 * client and a phone-side client that share one session through the CA's QR string. The tests
 * check double encryption in both directions, the rejection of a message meant for another phone
 * key, file storage of public keys, and the error paths of symmetric and password encryption and
 * of QR command and backup-image parsing. Each test builds its own session, so tests share no
 * state.
 */
using System.IO;
using Obvino.Models.Data;
using Obvino.Proto;
using Obvino.Proto.Crypto;
using Obvino.Shared.Core;
using Org.BouncyCastle.Crypto;
using Xunit;
using Zenvafen.BlindApi.Client;

public class ObvinoTests
{
    /// <summary>
    /// The phone is set up from the CA's own QR string, so both clients get the same session data.
    /// The phone key pair is returned so a test can choose which public key the CA encrypts for.
    /// </summary>
    private static (BlindClient Ca, BlindClient Phone, AsymKeyItem PhoneKey) Session()
    {
        var ca = new BlindClient("http://localhost", "test", "CA2MA");
        ca.InitClientApplication();
        var phoneKey = new AsymKeyItem(CryptoUtils.GetRandomAsymKeyPair());
        var phone = new BlindClient("MA2CA");
        phone.InitMobileApplication(QrCommand.Create(ca.GetQrString("wrapkey")), phoneKey);
        return (ca, phone, phoneKey);
    }

    [Fact]
    public void DoubleEncryptedMessagesCrossBothWays()
    {
        var (ca, phone, phoneKey) = Session();
        // The CA has no receiver key until one is set here, and it gets only the public half, as
        // after pairing.
        ca.ReceiverAsym = new AsymKeyItem(phoneKey.PubKey);
        // The CA's result is turned into Base64 text before the phone decrypts it, while the other
        // direction passes the object as is, so DoubleDecrypt is called with both kinds of input.
        var toPhone = phone.DoubleDecrypt(ca.DoubleEncryptPayload(StringObject.CreateWithString("to phone")).GetBase64String());
        var toCa = ca.DoubleDecrypt(phone.DoubleEncryptPayload(StringObject.CreateWithString("to CA")));
        Assert.True(toPhone.IsPayload && toCa.IsPayload);
        Assert.Equal("to phone", StringObject.Create(toPhone.TypedMessage.MessageBytes).Value);
        Assert.Equal("to CA", StringObject.Create(toCa.TypedMessage.MessageBytes).Value);
    }

    [Fact]
    public void MessageToAnotherPhoneKeyIsNotDecrypted()
    {
        var (ca, phone, _) = Session();
        // A fresh random pair gives a key id that differs from the phone's, so DoubleDecrypt
        // reports a key-id mismatch instead of a payload.
        ca.ReceiverAsym = new AsymKeyItem(CryptoUtils.GetRandomAsymKeyPair());
        var msg = phone.DoubleDecrypt(ca.DoubleEncryptPayload(new StringObject()));
        Assert.True(msg.IsKeyIdDifferent);
        Assert.StartsWith("Asymmetric keys are not matching", msg.ErrorMessage);
    }

    [Fact]
    public void FileProviderStoresPhoneKeys()
    {
        // A new temporary folder keeps keys from earlier runs out of the single-item count checked
        // below.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var key = new AsymKeyItem(Session().PhoneKey.PubKey);
        IAsymKeyItemProvider provider = new FileAsymKeyItemProvider(folder);
        provider.SaveAsymKeyItem(key);
        provider.SetMostRecentKeyId(key.KeyHashId);
        // A second provider on the same folder reads back what the first one saved, so the asserts
        // check what was written to the folder.
        IAsymKeyItemProvider again = new FileAsymKeyItemProvider(folder);
        Assert.Equal(key.PubKeyString, again.Get(key.KeyHashId).PubKeyString);
        Assert.Equal(key.KeyHashId, again.GetMostRecentKeyId());
        Assert.Single(again.GetAllAsymKeyItems());
    }

    [Fact]
    public void ErrorPaths()
    {
        var key = CryptoUtils.GetRandomSymKey();
        var enc = CryptoUtils.SymEncrypt(new byte[] { 1, 2 }, key);
        Assert.Equal(new byte[] { 1, 2 }, CryptoUtils.TrySymDecrypt(enc, key).Data.Bytes);
        // With a wrong key, SymDecrypt throws BouncyCastle's InvalidCipherTextException, while
        // TrySymDecrypt returns a result whose IsError is true.
        Assert.Throws<InvalidCipherTextException>(() => CryptoUtils.SymDecrypt(enc, CryptoUtils.GetRandomSymKey()));
        Assert.True(CryptoUtils.TrySymDecrypt(enc, CryptoUtils.GetRandomSymKey()).IsError());

        var backup = CryptoUtils.PasswordEncryptCryptoKey(key, "right");
        Assert.Equal(key.Key, CryptoUtils.PasswordDecryptCryptoKey(backup, "right").Key);
        Assert.Throws<InvalidCipherTextException>(() => CryptoUtils.PasswordDecryptCryptoKey(backup, "wrong"));

        // A backup image survives a round trip through its QR string, and the next line shows that
        // a Name is not needed for it to be valid.
        var image = QrBackupImage.Create(new QrBackupImage { Name = "k", Key = backup.GetBase64String() }.ToQrString());
        Assert.True(image.Name == "k" && image.IsValidBackupImage);
        Assert.True(new QrBackupImage { Key = backup.GetBase64String() }.IsValidBackupImage);
        var cmdText = Session().Ca.GetQrString("unwrapkey");
        // The prefix is cut off to show that Create accepts text without it; ToQrString adds it
        // back, so the result equals the original string.
        var cmd = QrCommand.Create(cmdText.Substring(QrCommand.Prefix.Length));
        Assert.True(cmd.IsValidCmd && cmd.Cmd == "unwrapkey" && cmd.ToQrString() == cmdText);

        // Plain text, null, a raw Base64 backup and a backup-image QR string must each fail as a
        // command and give non-empty error text.
        foreach (var text in new[] { "hello", null, backup.GetBase64String(), image.ToQrString() })
        {
            Assert.False(QrCommand.Create(text).IsValidCmd);
            Assert.NotEmpty(QrCommand.Create(text).Error);
        }
        // Parsing also fails the other way: a command string yields no backup key and is not a
        // valid backup image.
        Assert.True(string.IsNullOrEmpty(QrBackupImage.Create(cmdText).Key));
        Assert.False(new QrBackupImage { Key = cmdText }.IsValidBackupImage);
    }
}
