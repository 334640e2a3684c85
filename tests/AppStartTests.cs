using System;
using System.IO;
using Android.Emulator;
using Obvino.Proto.Crypto;
using Obvino.Shared.Core;
using QrsApp.Controls;
using QrsApp.Droid;
using Xamarin.Essentials;
using Xunit;
using Zenvafen.MobileClient;
using Zenvafen.MobileClient.Data;

// The app as MainActivity starts it on the phone stand-in.
public class AppStartTests
{
    internal static Phone StartPhone(string storage = null)
    {
        SecureStorage.FilePath = storage ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        return Phone.Start(typeof(MainActivity));
    }

    // The app starts again over the storage of the phone started last, which now holds a Master Key.
    internal static Phone RestartWithKey(string keyName, CryptoKey masterKey)
    {
        MobUtils.SaveOrangeKeys(new OrangeKeys { KeyName = keyName, MasterKeySym = masterKey });
        return StartPhone(SecureStorage.FilePath);
    }

    [Fact]
    public void StartsOnWelcomeWithoutAKeyAndOnTheScannerWithOne()
    {
        var phone = StartPhone();
        // Without a stored key the start screen offers Create New Master Key and the main page is
        // a NavigationPage; with a key the app opens on the scanner.
        Assert.Contains("Create New Master Key", phone.Screen());
        Assert.IsType<Xamarin.Forms.NavigationPage>(Xamarin.Forms.Application.Current.MainPage);

        var again = RestartWithKey("K1", CryptoUtils.GetRandomSymKey());
        Assert.Contains("(camera: scanning)", again.Screen());
    }

    [Fact]
    public void ViewsThatNothingNavigatesToLoad()
    {
        StartPhone();
        Assert.NotNull(new QrsApp.TestPage());
        Assert.NotNull(new Tmp());
        Assert.NotNull(new PixelStripe());
        Assert.NotNull(new HowItWorks());
    }
}
