/*
 * Page that gates the end of new-key setup on two confirmation checkboxes, then prepares the main
 * pages and makes the main app page the new navigation root.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Account.NewKey
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CongratulationsPage : QrsScrollPage
	{
		public CongratulationsPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Unchecks both boxes so the confirmation starts over.
		/// </summary>
		internal void ResetCheckboxes()
		{
			chkBox1.IsChecked = false;
			chkBox2.IsChecked = false;
		}

		private async void Continue_Clicked(object sender, EventArgs e)
		{
			// Both boxes must be checked; otherwise an alert is shown and navigation stops.
			if (!chkBox1.IsChecked || !chkBox2.IsChecked)
			{
				await DisplayAlert("Checkboxes unchecked", "Check the checkboxes to confirm your understanding of the Backup process", "Ok");
				return;
			}
			// Runs before App.MainAppPage is read as the new root.
			App.PrepareMainPages();
			await GoToNewRootAsync(App.MainAppPage);
		}

		private async void Label1_Tapped(object sender, EventArgs e)
		{
			// Tapping the label toggles its checkbox, so the text also works as a hit area.
			chkBox1.IsChecked = !chkBox1.IsChecked;
		}

		private async void Label2_Tapped(object sender, EventArgs e)
		{
			chkBox2.IsChecked = !chkBox2.IsChecked;
		}
	}
}
