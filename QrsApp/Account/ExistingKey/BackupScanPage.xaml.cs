/*
 * Reads QR codes from the camera and keeps scanning until one parses as a valid backup image. The
 * scanner runs only while the page is visible. A valid result is stored with its raw text in the
 * existing-user flow, and the backup password page is then pushed with the key's name. Stopping
 * prepares the main pages and pops back.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;

namespace QrsApp.Account.ExistingKey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupScanPage : QrsPageBase
    {
        public BackupScanPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            objScanner.IsScanning = true;
            lblTitle.Text = "Scanning Backup Image...";
        }

        protected override void OnDisappearing()
        {
            objScanner.IsScanning = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// True only when this page is the sole entry in the navigation stack, so there is nothing
        /// beneath it to pop back to.
        /// </summary>
        public bool NoPreviousPage()
        {
            return Navigation.NavigationStack.Count == 1 &&
                Navigation.NavigationStack[0] == this;
        }

        async void StopScanning_Clicked(object sender, EventArgs e)
        {
            objScanner.IsScanning = false;

            App.PrepareMainPages();
            await Navigation.PopAsync();
        }

        async void ZXingScannerView_OnScanResult(ZXing.Result result)
        {
            var qbi = Context.ParseBackupImage(result.Text);
            // Invalid scans are ignored and scanning continues, letting the user retry until a
            // valid image is read.
            if (qbi.IsValidBackupImage)
            {
                objScanner.IsScanning = false;

                // The flow state update and navigation run on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Context.ExistingUserFlow.QrBackupImage = qbi;
                    Context.ExistingUserFlow.QrCodeString = result.Text;

                    App.ExBackupPasswordPage.SetKeyName(qbi.Name);
                    await Navigation.PushAsync(App.ExBackupPasswordPage);
                });
            }
        }
    }
}
