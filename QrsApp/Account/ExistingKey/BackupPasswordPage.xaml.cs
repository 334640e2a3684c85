/*
 * Handles the password step for restoring an existing master key from a QR backup image.
 * SetKeyName fills the key-name entry and locks it when a non-blank name is supplied. On Continue,
 * the page checks the single password entry and trims the key name. It then loads the key on a
 * background task, using the password, the backup image's key and the resolved name. On success it
 * reuses the shared congratulations page; on failure it shows an alert and stays on this page.
 */
using QrsApp.Controls;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Account.ExistingKey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BackupPasswordPage : QrsScrollPage
    {
        public BackupPasswordPage()
        {
            InitializeComponent();
        }

        public void SetKeyName(string keyName)
        {
            KeyName.Text = keyName;
            // A blank or null name leaves the entry editable so the user can type one; any other
            // name becomes fixed.
            KeyName.IsReadOnly = !string.IsNullOrWhiteSpace(keyName);
        }

        public string GetKeyName()
        {
            // A non-blank name stored in the QR backup image wins over whatever is in the entry,
            // so the entry text is only a fallback.
            if (!string.IsNullOrWhiteSpace(Context.ExistingUserFlow.QrBackupImage.Name))
                return Context.ExistingUserFlow.QrBackupImage.Name;
            return KeyName.Text;
        }


        async void Continue_Clicked(object sender, EventArgs e)
        {
            bool isValidPassword = IsValidPassword(this.Password1);

            if (!isValidPassword)
                return;

            // Runs before the background call, so GetKeyName reads the entry only after Trim has
            // processed it.
            Trim(KeyName);

            IsLoading = true;
            // IsLoading is set just before and cleared just after, covering the whole
            // off-UI-thread load.
            bool result = await Task.Run(async () =>
            {
                return await Context.ExistingMasterKeyAsync(Password1.Text, Context.ExistingUserFlow.QrBackupImage.Key, GetKeyName());
            });
            IsLoading = false;

            if (!result)
            {
                await DisplayAlert("ERROR", "Provided Password might be wrong - unexpected error while trying to load your Master Key. Please try again", "OK");
                return;
            }

            // App.ExCongratulationsPage is one shared instance, so its message is set before each
            // push.
            App.ExCongratulationsPage.MessageText = "Success!";
            await Navigation.PushAsync(App.ExCongratulationsPage);
        }


    }
}
