/*
 * Ends first-time setup: the continue button calls App.PrepareMainPages, then pops the navigation
 * stack back to its root page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Account.CreateBackup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CongratulationsPage : QrsScrollPage
	{
		public CongratulationsPage ()
		{
			InitializeComponent ();
		}

		async void Continue_Clicked (Object sender, EventArgs e)
		{
			// Finish first-time account setup directly into main pages.
			App.PrepareMainPages ();
			await Navigation.PopToRootAsync ();
		}
	}
}
