/*
 * Collects a backup password; once IsValidPassword accepts both entries, it runs
 * Context.BackupMasterKeyAsync on a background task while IsLoading is set. On failure it shows an
 * alert and stays on this page. On success it passes the key name and QR code string to the shared
 * backup image page and pushes that page.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QrsApp.Controls;
using QrsApp.Account.CreateBackup;

namespace QrsApp.Account.CreateBackup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BackupPasswordPage : QrsScrollPage
	{
		public BackupPasswordPage ()
		{
			InitializeComponent ();
		}

		public void Email_Completed (Object sender, EventArgs e)
		{
			String email = ((Entry)sender).Text;
		}

		internal void SetKeyName (String keyName)
		{
			this.KeyName.Text = keyName;
		}

		async void Continue_Clicked (Object sender, EventArgs e)
		{
			// Do Validation
			if (IsValidPassword (Password1, Password2) == false) {
				return;
			}

			IsLoading = true;
			Boolean result = await Task.Run (async () => {
				return await Context.BackupMasterKeyAsync (Password1.Text);
			});
			IsLoading = false;

			// Error check.
			if (result == false) {
				await DisplayAlert ("ERROR", "Unexpected error while trying to backup your Master Key", "OK");
				return;
			}

			// Next, view Backup Image with Password
			App.CbBackupImagePage.SetKeyName (Context.OrangeKeys.KeyName);
			// The QR code string is read from Context.BackupFlow only after the backup call has
			// returned true.
			App.CbBackupImagePage.SetQrCode (Context.BackupFlow.QrCodeString);
			await this.Navigation.PushAsync (App.CbBackupImagePage);
		}
	}
}
