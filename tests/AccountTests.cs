using System.Linq;
using System.Text.RegularExpressions;
using Obvino.Proto.Crypto;
using Obvino.Shared.Core;
using QrsApp;
using Xamarin.Forms;
using Xunit;
using Zenvafen.MobileClient;

// The Master Key's account pages, driven on the phone stand-in.
public class AccountTests
{
    private static App App => (App)Application.Current;

    /// <summary>
    /// Takes the first run of non-space characters after "QR code: " in the screen text; when no QR
    /// code is on screen the group is unmatched and the result is an empty string.
    /// </summary>
    private static string QrCode(string screen) => Regex.Match(screen, @"QR code: (\S+)").Groups[1].Value;

    [Fact]
    public void CreatesANewMasterKey()
    {
        var phone = AppStartTests.StartPhone();
        phone.Tap("Create New Master Key");
        // The suggested key name is MasterKey_, then eight digits, an underscore and three digits
        // or capitals, as in MasterKey_12345678_A7Z.
        Assert.Matches(@"Key Name: \[MasterKey_\d{8}_[0-9A-Z]{3}\]", phone.WaitFor("Retype Password"));

        // An empty name and a five-character password are both rejected by one Continue, each with
        // its own message.
        phone.Type("Key Name", "");
        phone.Type("Backup Password", "short");
        phone.Type("Retype Password", "short");
        phone.Tap("Continue");
        var screen = phone.Screen();
        Assert.Contains("Key Name is required", screen);
        Assert.Contains("must be at least 8 characters", screen);
        // Backup Password still holds "short" here; the name grows to 101 characters and only the
        // retyped password changes, so the length message reports 101 and the mismatch message
        // appears.
        phone.Type("Key Name", new string('k', 101));
        phone.Type("Retype Password", "other");
        phone.Tap("Continue");
        Assert.Contains("must be < 100 characters (101)", phone.Screen());
        Assert.Contains("passwords do not match", phone.Screen());

        phone.Type("Key Name", "MyKey");
        phone.Type("Backup Password", "password1");
        phone.Type("Retype Password", "password1");
        phone.Tap("Continue");
        // The QR code holds the key name and the master key encrypted with the backup password, so
        // decrypting it with password1 must give back the key the app now holds.
        var image = App.QrsAppContext.ParseBackupImage(QrCode(phone.WaitFor("I have saved this image")));
        Assert.Equal("MyKey", image.Name);
        Assert.Equal(App.QrsAppContext.OrangeKeys.MasterKeySym.Key, CryptoUtils.PasswordDecryptCryptoKey(PasswordEncryptedBytes.Create(image.Key), "password1").Key);

        phone.Tap("I have saved this image");
        phone.WaitFor("Please confirm");
        phone.Tap("Done!");
        phone.WaitFor("Checkboxes unchecked");
        phone.Answer(true);
        phone.Tap("I have saved the Backup Image");
        phone.Tap("Done!");
        phone.WaitFor("Checkboxes unchecked");
        phone.Answer(true);
        phone.Tap("Re-installing this app");
        phone.Tap("Done!");
        phone.WaitFor("[ MyKey ]");

        // After a scan the main page's Actions still open.
        phone.Tap("Scan");
        phone.Tap("Stop Scanning");
        phone.Tap("Actions ...");
        phone.WaitFor("Backup Master Key");
    }

    [Fact]
    public void LoadsANamedBackupImage()
    {
        var phone = AppStartTests.StartPhone();
        var key = CryptoUtils.GetRandomSymKey();
        // The image is built straight from a random key encrypted with password1 and named Loaded,
        // without going through the create pages.
        var image = App.QrsAppContext.GetQrCodeString(CryptoUtils.PasswordEncryptCryptoKey(key, "password1"), "Loaded");

        phone.Tap("Load Existing Master Key");
        // Stop Scanning on the load scanner goes back to the welcome page.
        phone.WaitFor("(camera: scanning)");
        phone.Tap("Stop Scanning");
        phone.WaitFor("Create New Master Key");

        phone.Tap("Load Existing Master Key");
        // A code that is not a backup image leaves the camera scanning instead of opening the
        // password form.
        phone.Scan("not a backup image");
        Assert.Contains("(camera: scanning)", phone.Screen());
        phone.Scan(image);
        Assert.Contains("Key Name: [Loaded]", phone.WaitFor("Backup Password"));
        phone.Type("Backup Password", "password2");
        phone.Tap("Continue");
        // A wrong password brings up an alert; once it is dismissed the form is still there, so
        // the right password can be typed.
        phone.WaitFor("Provided Password might be wrong");
        phone.Answer(true);

        phone.Type("Backup Password", "password1");
        phone.Tap("Continue");
        phone.WaitFor("loaded from Backup Image");
        phone.Tap("Done!");
        phone.WaitFor("[ Loaded ]");
        Assert.Equal(key.Key, App.QrsAppContext.OrangeKeys.MasterKeySym.Key);
    }

    [Fact]
    public void BacksUpLogsOutAndLoadsTheBackupAgain()
    {
        // StartPhone runs first so that SecureStorage.FilePath points at fresh storage;
        // RestartWithKey then saves the key there and starts a second phone over it, which opens
        // on the scanner.
        AppStartTests.StartPhone();
        var key = CryptoUtils.GetRandomSymKey();
        var phone = AppStartTests.RestartWithKey("K1", key);
        phone.WaitFor("(camera: scanning)");
        phone.Tap("Stop Scanning");
        phone.WaitFor("[ K1 ]");

        phone.Tap("Actions ...");
        phone.Tap("Backup Master Key");
        // When an existing key is backed up, the name field is labelled read-only and holds that
        // key's name.
        Assert.Contains("Key Name (read-only): [K1]", phone.WaitFor("Retype Password"));
        phone.Type("Backup Password", "password1");
        phone.Type("Retype Password", "password1");
        phone.Tap("Continue");
        var image = QrCode(phone.WaitFor("I have saved this image"));
        phone.Tap("I have saved this image");
        phone.WaitFor("Make sure you have saved");
        phone.Tap("Done!");
        phone.WaitFor("Loaded Keys:");

        phone.Tap("Actions ...");
        phone.Tap("Logout");
        phone.WaitFor("Logout?");
        // Answering no to Logout? leaves the stored keys in place; answering yes clears them and
        // returns to the welcome page.
        phone.Answer(false);
        Assert.NotNull(MobUtils.LoadOrangeKeys());
        phone.Tap("Logout");
        phone.Answer(true);
        phone.WaitFor("Create New Master Key");
        Assert.Null(MobUtils.LoadOrangeKeys());

        phone.Tap("Load Existing Master Key");
        phone.Scan(image);
        phone.WaitFor("Backup Password");
        // The name read from the image can be changed before loading: the main page then shows the
        // new name, while the stored master key is the one that was backed up.
        phone.Type("Key Name", "K1 again");
        phone.Type("Backup Password", "password1");
        phone.Tap("Continue");
        phone.WaitFor("loaded from Backup Image");
        phone.Tap("Done!");
        phone.WaitFor("[ K1 again ]");
        Assert.Equal(key.Key, MobUtils.LoadOrangeKeys().MasterKeySym.Key);
    }
}
