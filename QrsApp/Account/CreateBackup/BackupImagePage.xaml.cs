/*
 * Page that displays a backup QR code and key name, both filled in by callers through the setters,
 * and moves on to the congratulations page when Continue is tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Account.CreateBackup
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

        bool IsValid()
        {
            return true;
        }

        async void Continue_Clicked(object sender, EventArgs e)
        {
            // Pushes the page held by App.CbCongratulationsPage onto this page's navigation stack.
            await this.Navigation.PushAsync(App.CbCongratulationsPage);
        }
    }
}
