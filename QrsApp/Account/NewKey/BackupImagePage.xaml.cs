/*
 * Displays a backup QR code and key name that callers supply after construction; pressing Continue
 * moves on to the app's congratulations page.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Account.NewKey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupImagePage : QrsScrollPage
    {
        public BackupImagePage()
        {
            InitializeComponent();
        }

        public void SetQrCode(string qrCode)
        {
            BackupQrCodeImage.BarcodeValue = qrCode;
        }

        public void SetKeyName(string keyName)
        {
            KeyName.Text = keyName;
        }

        private bool IsValid()
        {
            return true;
        }

        private async void Continue_Clicked(object sender, EventArgs e)
        {
            // Checkboxes are cleared before the push so the congratulations page opens without
            // ticks left over from an earlier visit.
            this.App.CongratulationsPage.ResetCheckboxes();
            await this.Navigation.PushAsync(this.App.CongratulationsPage);
        }
    }
}
