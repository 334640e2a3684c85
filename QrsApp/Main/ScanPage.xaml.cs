/*
 * Turns a scanned QR code, or a string queued in ManualQrCodeString, into a QrCommand. Invalid
 * codes show an alert. Valid ones stop scanning and await Context.DownloadRequestAsync. The page
 * then sets App.MainPage to the pairing page if the flow has pairing; otherwise it calls
 * DownloadCompleted and shows the scan confirm page. Page changes go through
 * BeginInvokeOnMainThread because results can arrive off the UI thread.
 */
using DevExpress.XamarinForms.Editors;
using Obvino.Models.Data;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace QrsApp.Main
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ScanPage : QrsPageBase
  {
    public ScanPage() {
      InitializeComponent();
    }

    protected override void OnAppearing() {
      base.OnAppearing();
      if (!String.IsNullOrWhiteSpace(Context.QrCommandFlow.ManualQrCodeString)) {
        var result = Context.QrCommandFlow.ManualQrCodeString;
        // Cleared before processing so that a later appearance scans instead of replaying the same
        // string.
        Context.QrCommandFlow.ManualQrCodeString = null;
        // Runs off the UI thread; OnScanResult marshals its UI work back with
        // BeginInvokeOnMainThread.
        Task.Run(() => OnScanResult(result));
      } else {
        objScanner.IsScanning = true;
        lblTitle.Text = "Scanning...";
      }
    }

    protected override void OnDisappearing() {
      objScanner.IsScanning = false;
      base.OnDisappearing();
    }

    public bool NoPreviousPage() {
      // True only when this page is the sole entry on the navigation stack.
      return Navigation.NavigationStack.Count == 1 && Navigation.NavigationStack[0] == this;
    }

    async void StopScanning_Clicked(object sender, EventArgs e) {
      objScanner.IsScanning = false;
      App.GotoMainPage();
    }

    async void ZXingScannerView_OnScanResult(Result result) {
      await OnScanResult(result.Text);
    }

    async Task OnScanResult(string result) {
      var qcmd = QrCommand.Create(result);
      if (qcmd.IsValidCmd) {
        await OnScanResult(qcmd);
      } else {
        Device.BeginInvokeOnMainThread(async () => {
          // Remembers the prior scanning state, so the alert only pauses scanning and restores it
          // afterwards.
          var scanning = objScanner.IsScanning;
          objScanner.IsScanning = false;
          await DisplayAlert("ERROR", "PLEASE TRY AGAIN - non-supported QR CODE - " + qcmd.Error, "OK");
          objScanner.IsScanning = scanning;
        });
      }
    }

    async Task OnScanResult(QrCommand qrCommand) {
      Device.BeginInvokeOnMainThread(() => objScanner.IsScanning = false);
      await Context.DownloadRequestAsync(qrCommand);

      if (Context.QrCommandFlow.HasPairing()) {
        Device.BeginInvokeOnMainThread(() => {
          App.PreparePairingPage();
          App.MainPage = App.PairingPage;
        });
      } else {
        Device.BeginInvokeOnMainThread(() => {
          App.PrepareScanConfirmPage();
          App.ScanConfirmPage.DownloadCompleted();
          App.MainPage = App.ScanConfirmPage;
        });
      }
    }
  }
}
