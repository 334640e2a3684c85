using System;
using System.IO;
using Android.Emulator;
using QrsApp.Controls;
using QrsApp.Droid;
using Xamarin.Essentials;
using Xunit;

// Job 1 and job 10: the app as MainActivity starts it on the phone stand-in.
public class AppStartTests
{
    internal static Phone StartPhone(string storage = null)
    {
        SecureStorage.FilePath = storage ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        return Phone.Start(typeof(MainActivity));
    }

    [Fact]
    public void StartsOnWelcomeWithoutAKeyAndOnTheScannerWithOne()
    {
        var phone = StartPhone();
        Assert.Contains("Create New Master Key", phone.Screen());
        Assert.IsType<Xamarin.Forms.NavigationPage>(Xamarin.Forms.Application.Current.MainPage);

        Zenvafen.MobileClient.MobUtils.SaveOrangeKeys(new Zenvafen.MobileClient.Data.OrangeKeys { KeyName = "K1", MasterKeySym = Obvino.Shared.Core.CryptoUtils.GetRandomSymKey() });
        var again = StartPhone(SecureStorage.FilePath);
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
