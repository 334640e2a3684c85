/*
 * Handles the password step for creating a new master key. On Continue it checks the key-name
 * entry and that both password entries pass IsValidPassword, and stops if either check fails. It
 * then creates the key on a background task, showing the loading state meanwhile. On success it
 * gets the shared backup-image page ready with the flow's key name and a QR code string, and
 * navigates there. On failure it shows an alert and stays on this page.
 */
using QrsApp.Controls;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Account.NewKey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordPage : QrsScrollPage
    {
        public PasswordPage()
        {
            InitializeComponent();
        }

        public void Email_Completed(object sender, EventArgs e)
        {
            var entry = (Entry)sender;
            var email = entry.Text;
        }

        internal void SetKeyName(string keyName)
        {
            this.KeyName.Text = keyName;
        }

        async void Continue_Clicked(object sender, EventArgs e)
        {
            bool isValidKeyName = IsValidKeyName(KeyName);
            // Both checks run before the early return, so neither is skipped when the other fails.
            bool isValidPassword = IsValidPassword(this.Password1, this.Password2);

            if (!isValidKeyName || !isValidPassword)
                return;

            IsLoading = true;
            // The UI thread stays free during key creation, and the loading flag surrounds the
            // await.
            bool result = await Task.Run(async () =>
            {
                return await Context.NewMasterKeyAsync(Password1.Text, KeyName.Text);
            });
            IsLoading = false;

            if (!result)
            {
                await DisplayAlert("ERROR", "Unexpected error while trying to create Master Key", "OK");
                return;
            }

            // Reads from Context.NewUserFlow rather than the entry, using the values
            // NewMasterKeyAsync left there. The QR string is built from the password-encrypted
            // master key and the key name.
            App.BackupImagePage.SetKeyName(Context.NewUserFlow.KeyName);
            App.BackupImagePage.SetQrCode(Context.GetQrCodeString(Context.NewUserFlow.PasswordEncryptedMasterKey, Context.NewUserFlow.KeyName));

            await Navigation.PushAsync(App.BackupImagePage);
        }
    }
}
