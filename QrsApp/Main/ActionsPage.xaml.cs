/*
 * Page handlers that unload or back up the loaded key set, hand control to other app pages, and
 * run background work while IsLoading shows a busy state. Each navigation first calls an App
 * Prepare method so the target page exists before it is shown or pushed.
 */
using System;
using System.Threading.Tasks;
using Zenvafen.MobileClient.Data;
using Zenvafen.MobileClient;
using Xamarin.Forms.Xaml;

namespace QrsApp.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionsPage : QrsScrollPage
    {
        public ActionsPage()
        {
            InitializeComponent();
            // Controls under vwDebugOnlyControls appear only when IsDebug is true.
            vwDebugOnlyControls.IsVisible = IsDebug;
        }

        private async void Logout_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns true only for "Yes"; any other answer leaves keys and storage
            // untouched.
            if (!await DisplayAlert("Logout?", "Logout only if you have already created a Backup Image of your Master Key. " +
                    "Do you still want to Logout and unload your Master Key?", "Yes", "No"))
            {
                return;
            }
            // Keys are dropped from memory, secure storage is cleared, then the welcome page
            // becomes the new root.
            Context.OrangeKeys = null;
            MobUtils.SecureStorageClear();
            App.MainAppPage.SetKeyName("empty");
            App.PrepareWelcomePage();
            await GoToNewRootAsync(App.WelcomePage);
        }

        private async void Backup_Clicked(object sender, EventArgs e)
        {
            App.PrepareCreateBackupPages();
            // The password page is pushed only while it has no parent; otherwise the handler shows
            // that parent and stops.
            if (App.CbBackupPasswordPage.Parent != null)
            {
                await DisplayAlert("Error", $"CbBackupPasswordPage already has parent: {App.CbBackupPasswordPage.Parent}", "OK");
                return;
            }
            App.CbBackupPasswordPage.SetKeyName(Context.OrangeKeys.KeyName);
            await Navigation.PushAsync(App.CbBackupPasswordPage);
        }

        private async void ScanInput_Clicked(object sender, EventArgs e)
        {
            App.PrepareLoginPages();
            // Replaces the app's main page instead of pushing onto this page's navigation stack.
            App.MainPage = App.ScanInputPage;
        }

        private async void ResetPairing_Clicked(object sender, EventArgs e)
        {
            IsLoading = true;
            // ResetPairing runs on a worker thread so the UI stays responsive while the busy state
            // shows.
            await Task.Run(() =>
            {
                Context.ResetPairing();
            });
            IsLoading = false;
        }

        private async void Test_Clicked(object sender, EventArgs e)
        {
            IsLoading = true;
            // Only shows the busy state for two seconds.
            await Task.Delay(2000);
            IsLoading = false;
        }

    }
}
