/*
 * Shows the pairing code from the current QR command flow and, if the flow holds an error, shows
 * an alert and returns to the main page. Continue clears the request, downloads the QR command's
 * request in the background while the loading state is shown, then switches to a freshly prepared
 * scan-confirm page. Cancel returns to the main page.
 */
#pragma warning disable
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Main {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PairingConfirm : QrsScrollPage {
        public PairingConfirm() {
            InitializeComponent();
        }
        protected override void OnAppearing() {
            base.OnAppearing();
            // The code is set before the error check, so it is filled in even when the alert
            // follows.
            lblPairingCode.Text = Context.QrCommandFlow.PairingRequest.PairingCode;
            var error = Context.QrCommandFlow.ErrorMessage;
            if (!string.IsNullOrWhiteSpace(error)) {
                Device.BeginInvokeOnMainThread(() => {
                    DisplayAlert("ERROR", error, "OK");
                    App.GotoMainPage();
                    return;
                });
            }
        }
        async void Continue_Clicked(object sender, EventArgs e) {
            Context.QrCommandFlow.ClearRequest();
            Context.BlindClient.DoNotResetMessageNumbers = true;
            IsLoading = true;
            // Task.Run keeps the download off the UI thread, and the await resumes here so the
            // loading flag and page switch run after it.
            await System.Threading.Tasks.Task.Run(async () => {
                await Context.DownloadRequestAsync(Context.QrCommandFlow.QrCommand);
                return;
            });
            IsLoading = false;
            // Preparing the page first means DownloadCompleted and the MainPage swap act on the
            // new instance.
            App.PrepareScanConfirmPage();
            App.ScanConfirmPage.DownloadCompleted();
            App.MainPage = App.ScanConfirmPage;
        }
        async void Cancel_Clicked(object sender, EventArgs e) {
            App.GotoMainPage();
        }
        public void ShowButtons() {
        }
        public void HideButtons() {
        }
    }
}
